/*
 * Period arithmetic in days, with 0 meaning calendar months: the year's first period start, the
 * start of today's period, and stepping by whole periods.
 */
using System;

namespace WorkingTimerApp.Core.Utils
{
    public static class PeriodUtils
    {
        public static DateTime GetFirstDayOfPeriodInYear(int workPeriod, int weekStart, int year)
        {
            DateTime periodDate = new DateTime(year, 1, 1);
            if (workPeriod == 0)
            {
                return periodDate;
            }

            // 0 is Monday and 6 is Sunday, while 1 to 5 match DayOfWeek weekStart + 1, so 2 is
            // Wednesday. Other values never match, and the loop never ends.
            while (!(weekStart == 0 && periodDate.DayOfWeek == DayOfWeek.Monday ||
                     weekStart == 6 && periodDate.DayOfWeek == DayOfWeek.Sunday ||
                     weekStart > 0 && weekStart < 6 && weekStart + 1 == (int)periodDate.DayOfWeek))
            {
                periodDate = periodDate.AddDays(1);
            }

            return periodDate;
        }

        public static DateTime GetCurrentFirstDayOfPeriod(int workPeriod, int weekStart, int year, int month)
        {
            if (workPeriod == 0)
            {
                return new DateTime(year, month, 1);
            }

            var periodDate = GetFirstDayOfPeriodInYear(workPeriod, weekStart, year);

            // The double modulo keeps delta non-negative even before the anchor: -4 % 7 is -4,
            // plus 7 gives 3, so the period began 3 days ago. The result keeps today's time of
            // day.
            int delta = ((DateTime.Now.Date - periodDate).Days % workPeriod + workPeriod) % workPeriod;
            return DateTime.Now.AddDays(-delta);
        }

        public static DateTime GetNextPeriod(int workPeriod, DateTime date, int delta = 1)
        {
            if (workPeriod != 0)
            {
                return date.AddDays(delta * workPeriod);
            }

            return date.AddMonths(delta);
        }
    }
}
