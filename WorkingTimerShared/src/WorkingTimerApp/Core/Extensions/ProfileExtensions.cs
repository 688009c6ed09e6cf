/*
 * Extension methods that read a profile's WorkPeriod as a day count, where 0 stands for calendar
 * months. They turn it into period lengths, start dates and yearly counts. Start dates and
 * stepping come from PeriodUtils; the yearly count walks forward from the first start date.
 */
using System;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Utils;

namespace WorkingTimerApp.Core.Extensions
{
    public static class ProfileExtensions
    {
        public static bool IsWeekWorkPeriod(this Profile profile)
        {
            return profile.WorkPeriod == 7;
        }

        public static bool IsFortnightWorkPeriod(this Profile profile)
        {
            return profile.WorkPeriod == 14;
        }

        public static bool IsMonthWorkPeriod(this Profile profile)
        {
            return profile.WorkPeriod == 0;
        }

        public static int GetPeriodDayCount(this Profile profile, DateTime date)
        {
            if (!profile.IsMonthWorkPeriod())
            {
                return profile.WorkPeriod;
            }

            return DateTime.DaysInMonth(date.Year, date.Month);
        }

        public static DateTime GetCurrentFirstDayOfPeriod(this Profile profile, int year, int month)
        {
            // The only method here that accepts a null profile. It falls back to 0 and 0, which
            // gives the first of the month.
            return PeriodUtils.GetCurrentFirstDayOfPeriod(profile?.WorkPeriod ?? 0, profile?.WeekStartDay ?? 0, year, month);
        }

        public static DateTime GetLastDayOfPeriod(this Profile profile, DateTime periodStart)
        {
            // Adds the full period length, so the result is the first day of the following period.
            // A seven-day period starting on the 4th returns the 11th; a month period starting on
            // the 1st of a 31-day month returns the 1st of the next month.
            return periodStart.AddDays(profile.GetPeriodDayCount(periodStart));
        }

        public static DateTime GetFirstDayOfPeriodInYear(this Profile profile, int year)
        {
            return PeriodUtils.GetFirstDayOfPeriodInYear(profile.WorkPeriod, profile.WeekStartDay,  year);
        }

        public static DateTime GetNextPeriod(this Profile profile, DateTime date, int delta = 1)
        {
            return PeriodUtils.GetNextPeriod(profile.WorkPeriod, date, delta);
        }

        public static int GetPeriodsCountInYear(this Profile profile, int year)
        {
            if (profile.IsMonthWorkPeriod())
            {
                return 12;
            }

            // Starts two below 365 / WorkPeriod so the first probe lies inside the year, then
            // counts period starts while they stay in it. Example: weekly periods in a leap year
            // whose first Monday is day 1. result is 50 and the probe lands on day 344. Three more
            // steps stay in the year, giving 53.
            int result = 365 / profile.WorkPeriod - 2;
            DateTime oneYearDate = profile.GetFirstDayOfPeriodInYear(year).AddDays((result - 1) * profile.WorkPeriod);

            while (true)
            {
                oneYearDate = oneYearDate.AddDays(profile.WorkPeriod);
                if (oneYearDate.Year != year)
                {
                    break;
                }
                ++result;
            }

            return result;
        }
    }
}
