/*
 * Calendar checks on plain year, month and day values. IsPassedDate compares against the device's
 * local current date.
 */
using System;

namespace WorkingTimer.SharedObjects.Helpers
{
    public static class DateUtils
    {
        public static bool IsPassedDate(int year, int month, int day)
        {
            var now = DateTimeOffset.Now;
            // Any earlier year, or an earlier month in the current year, counts as passed.
            if (year < now.Year || ((month < now.Month) && year == now.Year))
                return true;

            // Within the current month, days up to and including today count as passed; later
            // months and years return false.
            return day <= now.Day && month == now.Month && year == now.Year;
        }
        
        public static bool IsWeekend(int year, int month, int day)
        {
            // Noon at offset zero; DayOfWeek depends only on the date given.
            var date = new DateTimeOffset(year, month, day, 12, 0, 0, TimeSpan.Zero);
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }
    }
}
