/*
 * Describes the client: OS and its version, app version name and code, account, country, language
 * and device id.
 */
namespace WorkingTimer.Core.Models
{
    public class Metadata
    {
        /// <summary>
        /// Only Os has a default, "n/a"; the other strings stay null until they are set.
        /// </summary>
        public string Os { get; set; } = "n/a";
        public string OsVersion { get; set; }
        public string AppVersionName { get; set; }
        public int AppVersionCode { get; set; }
        public long AccountId { get; set; }
        public string CountryCode { get; set; }
        public string LanguageCode { get; set; }
        public string DeviceId { get; set; }
    }
}
