/*
 * Plain data describing a client device: its id, OS (one of the three constants below), language
 * code and app version.
 */
namespace WorkingTimer.SharedObjects.ApiModels
{
    public class DeviceInfoModel
    {
        public const string OS_ANDROID = "android";
        public const string OS_IOS = "ios";
        public const string OS_WINDOWS = "windows";

        public string DeviceId;
        public string Os;
        public string LanguageCode;
        public string AppVersion;
    }
}
