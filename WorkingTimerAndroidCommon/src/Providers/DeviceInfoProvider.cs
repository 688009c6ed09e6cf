/*
 * Builds the device description sent with API calls: a fixed os name, the app version name from
 * the package manager, an empty device id and the default locale's language code.
 */
using Android.Content;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.ApiModels;

namespace WorkingTimer.AndroidCommon.Providers
{
    public class DeviceInfoProvider : IDeviceInfoProvider
    {
        private Context _context;
        
        public DeviceInfoProvider(Context context)
        {
            _context = context;
        }
        
        public DeviceInfoModel Provide()
        {
            // A new model is built on every call; nothing is cached.
            return new DeviceInfoModel()
            {
                Os = "android",
                AppVersion = _context.PackageManager.GetPackageInfo(_context.PackageName, 0).VersionName,
                DeviceId = string.Empty,
                LanguageCode = Java.Util.Locale.Default.Language
            };
        }
    }
}
