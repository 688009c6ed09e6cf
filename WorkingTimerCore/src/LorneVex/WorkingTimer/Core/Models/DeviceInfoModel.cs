namespace LorneVex.WorkingTimer.Core.Models
{
    /// <summary>
    /// Public fields, not properties.
    /// </summary>
    public class DeviceInfoModel
    {
        /// <summary>
        /// Device UUID, i.e. 123e4567-e89b-12d3-a456-426655440000
        /// </summary>
        public string DeviceId;

        /// <summary>
        /// Can be: android, ios, web
        /// </summary>
        public string Os;

        /// <summary>
        /// Device language code, i.e. EN
        /// </summary>
        public string LanguageCode;

        /// <summary>
        /// eq: 2.7.15
        /// </summary>
        public string AppVersion;
    }
}
