using System.Globalization;
using Android.Content;
using LorneVex.Core.Mobile.Interfaces;

namespace WorkingTimer.App.Implementations
{
    /// <summary>
    /// The app's strings by their resource names; an unknown name is returned as it is.
    /// </summary>
    public class StringProvider : IStringProvider
    {
        private readonly Context _context;

        public StringProvider(Context context)
        {
            _context = context;
        }

        public string GetString(string sid)
        {
            var field = typeof(Resource.String).GetField(sid);
            return field == null ? sid : _context.GetString((int)field.GetValue(null));
        }

        public string GetMonthName(int month) => CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month);
    }
}
