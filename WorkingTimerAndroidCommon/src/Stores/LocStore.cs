/*
 * Returns the three-letter ISO country code of the locale in the context's current resource
 * configuration.
 */
using Android.Content;
using Android.Content.Res;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.AndroidCommon.Stores
{
    public class LocStore : ILocStore
    {
        private readonly Context _context;

        public LocStore(Context context)
        {
            _context = context;
        }

        public string GetCountryCode()
        {
            var locale = _context.Resources.Configuration.Locale;
            return locale.ISO3Country;
        }
    }
}
