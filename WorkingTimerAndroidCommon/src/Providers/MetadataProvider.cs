/*
 * Gathers device and account metadata once and caches it. The first ProvideForWT call collects the
 * OS, serial, locale, account id and app version. Every later call, including through Provide,
 * returns that same object.
 */
using Android.Content;
using Android.OS;
using Java.Util;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.AndroidCommon.Providers
{
    public class MetadataProvider : IWTMetadataProvider
    {
        /// <summary>
        /// Null until the first call. The account id inside is never refreshed, even if the user
        /// changes.
        /// </summary>
        private WtMetadata _data;
        private readonly Context _context;
        private readonly Identity _identity;
        
        public MetadataProvider(Context context, Identity identity)
        {
            _context = context;
            _identity = identity;
        }
        
        public WtMetadata ProvideForWT()
        {
            if (_data != null)
            {
                return _data;
            }

            var serial = string.Empty;
            try
            {
                // If reading the serial throws, DeviceId stays empty.
                serial = Build.Serial;
            }
            catch
            {
                // ignored
            }

            // Country is the default locale's two-letter code; language is its three-letter ISO
            // code.
            var locale = Locale.Default;
            _data = new WtMetadata
            {
                Os = "android",
                DeviceId = serial,
                OsVersion = Build.VERSION.Release,
                AccountId = _identity.GetUserId(),
                CountryCode = locale.Country,
                LanguageCode = locale.ISO3Language
            };
            // If the package lookup fails, both version fields stay unset, but the rest is still
            // cached and returned.
            try
            {
                var info = _context.PackageManager.GetPackageInfo(_context.PackageName, 0);
                _data.AppVersionName = info.VersionName;
                _data.AppVersionCode = info.VersionCode;
            }
            catch
            {
                // ignored
            }

            return _data;
        }

        public Metadata Provide()
        {
            return ProvideForWT();
        }
    }
}
