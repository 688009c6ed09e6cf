/*
 * Describes the user's device and app build. Os defaults to n/a until it is set, and the constants
 * give the expected platform values.
 */
namespace LorneVex.Core.Mobile.Models
{
    /// <summary>
    /// User's device metadata
    /// </summary>
    public class Metadata
    {
        public const string OS_ANDROID = "android";
        public const string OS_IOS = "ios";
        public const string OS_WINDOWS = "windows";

        public string Os { get; set; } = "n/a";

        public string DeviceId { get; set; }

        public string OsVersion { get; set; }

        public string AppVersionName { get; set; }

        public int AppVersionCode { get; set; }
    }
}
