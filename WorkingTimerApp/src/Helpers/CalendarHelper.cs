/*
 * Extension helpers on Profile for calendar text. One checks whether the profile's country is in a
 * fixed list. One formats vacation time in days and hours. Others build a period label, which is
 * either a month name from MonthHelper or a range from DateTimeUtils.FormatPeriod.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Java.Util;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.Core.Enums;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Extensions;

namespace WorkingTimer.App.Helpers
{
    public static class CalendarHelper
    {
        public const string FORTNIGHT = "fortnight";
        public const string WEEK = "week";
        public const string MONTH = "month";

        public static bool IsAngloAmerican(this Profile profile)
        {
            try
            {
                // Uses the profile's country, or the default locale's three-letter country when
                // the profile has none, lowercased. For example, "USA" matches "usa", but a
                // two-letter "US" does not.
                var countryCode = profile?.Country?.ToLower() ?? Locale.Default?.ISO3Country?.ToLower() ?? string.Empty;
                
                string[] countries =
                {
                    "usa", "gbr", "aus", "irl", "can", "nzl", "jam"
                };

                return countries.Contains(countryCode);
            }
            catch
            {
                // ignored
            }

            // Also reached when reading the country throws, because the catch above swallows the
            // exception.
            return false;
        }

        public static string FormatVacations(this Profile profile, Activity activity, int vacationInMinutes,
            bool showUnused = true)
        {
            if (profile == null || profile.Worktime == 0 || activity == null)
                return string.Empty;

            // Profile.Worktime is the divisor for one day. With Worktime 480 and 1100 minutes:
            // days = 2, the remainder is 140, and hours = 2 after truncating 140/60. Remainders
            // under 60 are dropped.
            var days = (int)Math.Truncate((decimal)vacationInMinutes / profile.Worktime);
            var hours = (int)Math.Truncate((vacationInMinutes % profile.Worktime) / 60m);

            var dayText = activity.GetString(Resource.String.calendar_day);

            // With showUnused, the profile's Holidays value comes first as "Holidays/days";
            // otherwise only the computed days appear.
            var result =(showUnused ? $"{profile.Holidays}{dayText} / " : string.Empty) +  $"{days}{dayText}";

            if (hours > 0)
            {
                result += $" {hours}{activity.GetString(Resource.String.time_hour)}";
            }

            return result;
        }

        public static string GetPeriodDesc(this Profile profile, Context context, DateTime date)
        {
            return GetPeriodDesc(profile, context, date.Year, date.Month, date.Day);
        }

        public static string GetPeriodDesc(this Profile profile, Context context, int year, int month, int day)
        {
            if (profile == null || context == null)
                return string.Empty;

            // Profiles whose work period is a month get the month name. Any other work period is
            // formatted as a period containing the given date.
            if (!profile.IsMonthWorkPeriod())
            {
                return DateTimeUtils.FormatPeriod(day, month, year, profile.WorkPeriod);
            }

            return MonthHelper.GetMonthName(context, month);
        }

        public static string GetPeriodDesc(Context context, int year, int month, int day, int workPeriod)
        {
            if (context == null)
                return string.Empty;

            // A workPeriod of zero or less is treated as monthly and gives the month name.
            if (workPeriod > 0)
            {
                return DateTimeUtils.FormatPeriod(day, month, year, workPeriod);
            }

            return MonthHelper.GetMonthName(context, month);
        }
    }
}
