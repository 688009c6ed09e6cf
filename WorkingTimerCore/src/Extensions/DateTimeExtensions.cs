/*
 * DateTime helpers for past-date and weekend checks.
 */
using System;

namespace WorkingTimer.Core.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Compared against DateTime.UtcNow: a dt one hour ahead gives about -0.04 days, so the
        /// result is false.
        /// </summary>
        public static bool IsPassedDate(this DateTime dt) => (DateTime.UtcNow - dt).TotalDays >= 0;

        public static bool IsWeekend(this DateTime dt) => dt.DayOfWeek == DayOfWeek.Sunday || dt.DayOfWeek == DayOfWeek.Saturday;
    }
}
