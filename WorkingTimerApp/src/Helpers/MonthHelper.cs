/*
 * Maps a month number from 1 to 12 to its localized name from the given context's string
 * resources. Any other number yields an empty string.
 */
using Android.Content;
using Java.Lang;
using WorkingTimer.App;
using WorkingTimer.App.Helpers;

namespace WorkingTimer.App.Helpers
{
    public static class MonthHelper
    {
        /// <summary>
        /// m is 1-based: 1 gives month_jan and 10 gives month_okt. context must not be null,
        /// because its Resources are read before the switch.
        /// </summary>
        public static string GetMonthName(Context context, int m)
        {
            // Stays "" for numbers outside 1 to 12, such as 0 or 13, because no case matches.
            var month = "";
            var r = context.Resources;

            switch (m)
            {
                case 1:
                    month = r.GetText(Resource.String.month_jan);
                    break;
                case 2:
                    month = r.GetText(Resource.String.month_feb);
                    break;
                case 3:
                    month = r.GetText(Resource.String.month_mar);
                    break;
                case 4:
                    month = r.GetText(Resource.String.month_april);
                    break;
                case 5:
                    month = r.GetText(Resource.String.month_may);
                    break;
                case 6:
                    month = r.GetText(Resource.String.month_jun);
                    break;
                case 7:
                    month = r.GetText(Resource.String.month_jul);
                    break;
                case 8:
                    month = r.GetText(Resource.String.month_aug);
                    break;
                case 9:
                    month = r.GetText(Resource.String.month_sep);
                    break;
                case 10:
                    month = r.GetText(Resource.String.month_okt);
                    break;
                case 11:
                    month = r.GetText(Resource.String.month_nov);
                    break;
                case 12:
                    month = r.GetText(Resource.String.month_dec);
                    break;
            }

            return month;
        }
    }
}
