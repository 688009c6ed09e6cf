using System;

namespace WorkingTimer.Core.Enums
{
    /// <summary>
    /// Powers of two so flags combine; bit 1 is left unused.
    /// </summary>
    [Flags]
    public enum WorkDayFlags
    {
        None = 0,
        WeekendOvertime = 2,
        WeekendNormal = 4,
        HolidayOvertime = 8,
        HolidayNormal = 16
    }
}
