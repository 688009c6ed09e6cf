/*
 * Holds a work profile's schedule, pay rates and company link. The rules for each kind of day come
 * from WorkDaysFlags through four read-only flag checks. Hours per weekday live in
 * WorkHoursPerDay, and WorkHoursPerDayStr flattens that map to a comma-separated string and
 * rebuilds it from one. Days without hours hold -1, taken from a static default that each profile
 * copies instead of sharing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Models
{
    public class Profile : BaseModel
    {

        public string Name { get; set; }
        public int Worktime { get; set; }
        public int BreakTime { get; set; }
        public int TimeRound { get; set; }
        public int Holidays { get; set; }
        public bool IsSelected { get; set; }
        public int PlannedIn { get; set; }
        public int PlannedOut { get; set; }
        public int WorkPeriod { get; set; }
        public int WeekStartDay { get; set; }
        public WorkDayFlags WorkDaysFlags { get; set; }
        public Guid ProfileGuid { get; set; }
        public string Currency { get; set; }
        public string Country { get; set; }
        public int OvertimeFundRetention { get; set; }
        public int SickDays { get; set; }
        public ProfileType Type { get; set; }
        public decimal MoneyPerHoliday { get; set; }
        public decimal MoneyPerOverTime { get; set; }
        public decimal MoneyPerSaturday { get; set; }
        public decimal MoneyPerSunday { get; set; }
        public decimal MoneyPerShiftAfternoon { get; set; }
        public decimal MoneyPerShiftNight { get; set; }
        public decimal RemainVacation { get; set; }
        public decimal CashPerHour { get; set; } = 1;

        /// <summary>
        /// HasFlag tests bits, so more than one of these checks can be true at once when
        /// WorkDaysFlags combines values.
        /// </summary>
        public bool IsWeekendOvertime => WorkDaysFlags.HasFlag(WorkDayFlags.WeekendOvertime);
        public bool IsWeekendWorkDay => WorkDaysFlags.HasFlag(WorkDayFlags.WeekendNormal);

        public bool IsHolidayOvertime => WorkDaysFlags.HasFlag(WorkDayFlags.HolidayOvertime);
        public bool IsHolidayWorkDay => WorkDaysFlags.HasFlag(WorkDayFlags.HolidayNormal);

        public string WorkHoursPerDayStr
        {
            // Values are written in key order, which follows the DayOfWeek numbers with Sunday as
            // 0, so the default map gives seven "-1" parts with Sunday's first.
            get => string.Join(",", WorkHoursPerDay.OrderBy(x => x.Key).Select(x => x.Value));
            set
            {
                // i numbers the parts from 0 and casts each number to DayOfWeek, so "0,8,8" maps
                // Sunday to 0 and Monday and Tuesday to 8, and leaves the other days out of the
                // new map. Because the getter writes Sunday first, a round trip keeps each day. An
                // eighth part would get a key past Saturday.
                int i = 0;
                // A null or blank value gives a copy of the empty map; an empty part gives -1; a
                // non-number part makes int.Parse throw.
                WorkHoursPerDay = string.IsNullOrWhiteSpace(value)
                    ? new Dictionary<DayOfWeek, int>(EMPTY_WORKHOURS_PER_DAY)
                    : value.Split(',').ToDictionary((_) => (DayOfWeek)i++, x => string.IsNullOrEmpty(x) ? -1 : int.Parse(x));
            }
        }

        /// <summary>
        /// Each profile starts with its own copy of the default map, so changing it in place
        /// affects only this profile.
        /// </summary>
        public IDictionary<DayOfWeek, int> WorkHoursPerDay { get; set; } = new Dictionary<DayOfWeek, int>(EMPTY_WORKHOURS_PER_DAY);

        public virtual ICollection<ProfileToTag> ToTags { get; set; }
        public virtual ICollection<ProfileCustomField> ToCustomFields { get; set; }

        public bool CanBeDeleted { get; set; }
        public Guid? CompanyId { get; set; }
        public string CompanyName { get; set; }


        /// <summary>
        /// Every weekday is -1 here, and within this class only copies of this map are assigned, so
        /// changing one profile's map leaves this default untouched.
        /// </summary>
        private static readonly Dictionary<DayOfWeek, int> EMPTY_WORKHOURS_PER_DAY = new Dictionary<DayOfWeek, int>
        {
            { DayOfWeek.Monday, -1 },
            { DayOfWeek.Tuesday, -1 },
            { DayOfWeek.Wednesday, -1 },
            { DayOfWeek.Thursday, -1 },
            { DayOfWeek.Friday, -1 },
            { DayOfWeek.Saturday, -1 },
            { DayOfWeek.Sunday, -1 },
        };
    }
}
