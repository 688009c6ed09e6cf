/*
 * Date and overtime helpers on WorkDay. They build dates from the record's Year, Month and Day,
 * and use -1 in InTime or OutTime as a marker for linked records. GetOverTime combines
 * IsPassedDate, which relies on DateUtils and the local clock, with IsWeekend, so its result for
 * the same record changes as days pass.
 */
using System;
using WorkingTimer.SharedObjects.Helpers;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Extensions
{
    public static class WorkDayExtensions
    {
        public static long GetDateHash(this WorkDay wd)
        {
            // A record linked to another one (RelatedWdId not -1) that has InTime -1 is filed
            // under the previous calendar day. For example, 1 Mar 2023 becomes 20230228.
            if (wd.RelatedWdId != -1 && wd.InTime == -1)
            {
                var dt = wd.GetDateTimeOffset();
                dt = dt.AddDays(-1);
                
                // The hash has the form yyyymmdd, which keeps numeric order the same as date
                // order.
                return dt.Year * 10000 + dt.Month * 100 + dt.Day;
            }
            
            return wd.Year * 10000 + wd.Month * 100 + wd.Day;
        }
        
        public static DateTimeOffset GetDateTimeOffset(this WorkDay wd)
        {
            // Midnight at offset zero, so the day of week is taken from the stored date alone, not
            // from the local zone.
            return new DateTimeOffset(wd.Year, wd.Month, wd.Day, 0, 0, 0, TimeSpan.Zero);
        }
        
        public static DateTime GetDateTime(this WorkDay wd)
        {
            // The DateTime has Kind Unspecified.
            return new DateTime(wd.Year, wd.Month, wd.Day);
        }

        public static long GetOverTime(this WorkDay wd, Profile profile)
        {
            // A Worktime of 0 means there is no daily target, so no overtime is reported.
            if (profile.Worktime == 0)
                return 0;

            // A shortfall is reported only once the day has come, as IsPassedDate counts today as
            // passed. Future days never go negative.
            var ot = wd.GetHours() - profile.Worktime;
            if (ot < 0 && !wd.IsPassedDate())
                return 0;

            // Weekend days always give 0, even when hours were worked. For example, with Worktime
            // 480 and 300 hours: a future weekday gives 0, a passed weekday gives -180, and any
            // Saturday gives 0.
            if (wd.IsWeekend())
                return 0;

            return ot;
        }

        public static bool IsWeekend(this WorkDay wd)
        {
            var date = wd.GetDateTimeOffset();
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }

        public static bool IsSaturday(this WorkDay wd)
        {
            var date = wd.GetDateTimeOffset();
            return date.DayOfWeek == DayOfWeek.Saturday;
        }

        public static bool IsSunday(this WorkDay wd)
        {
            var date = wd.GetDateTimeOffset();
            return date.DayOfWeek == DayOfWeek.Sunday;
        }
        
        public static bool IsPassedDate(this WorkDay wd)
        {
            return DateUtils.IsPassedDate(wd.Year, wd.Month, wd.Day);
        }
        
        public static bool IsAfternoonShift(this WorkDay wd)
        {
            // Afternoon means InTime strictly above 720 and not a night shift; a night shift takes
            // precedence.
            return wd.InTime > 720 && !wd.IsNightShift();
        }
        
        public static bool IsNightShift(this WorkDay wd)
        {
            // A night shift is any record with a -1 marker in either time, or one whose InTime is
            // at least 1140 and whose OutTime is at least 1380.
            return wd.InTime == -1 || wd.OutTime == -1 || (wd.InTime >= 1140 && wd.OutTime >= 1380);
        }
        
        public static bool HasNonEmptyTime(this WorkDay wd, Profile profile)
        {
            // Math.Abs makes the order of In and Out irrelevant; the span must be nonzero and at
            // least the profile's TimeRound.
            return wd.InTime != wd.OutTime && Math.Abs(wd.OutTime - wd.InTime) >= profile.TimeRound;
        }
    }
}
