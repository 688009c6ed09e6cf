/*
 * Bit flags marking weekend or holiday work, normal or overtime; flags combine by OR, e.g.
 * WeekendOvertime | HolidayNormal = 18.
 */
using System;

namespace WorkingTimer.Core.Enums
{
    [Flags]
    public enum WorkDayFlags
    {
        None = 0,
        WeekendOvertime = 2,
        WeekendNormal = 4,
        HolidayOvertime = 8,
        HolidayNormal = 16,
        /// <summary>
        /// All is 2 + 4 + 8 + 16 = 30.
        /// </summary>
        All = WeekendOvertime | WeekendNormal | HolidayOvertime | HolidayNormal,

        // Other names the code uses for the values above.
        Normal = None,
        /// <summary>
        /// Aliases share a value, so ToString on 4 may print either name.
        /// </summary>
        WeekendWorkDay = WeekendNormal,
        WeekendWork = WeekendNormal,
        HolidayWorkDay = HolidayNormal,
        BankHolidayWork = HolidayNormal,
        BankHolidayOvertime = HolidayOvertime
    }
}
