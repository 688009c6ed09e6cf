/*
 * Per-day data for a profile, located by year, month and day, with optional work hours.
 */
using System;

namespace WorkingTimer.Core.Models
{
    public class DayInfo : BaseModel
    {
        public int Month { get; set; }
        public int Year { get; set; }
        public int Day { get; set; }
        public Guid ProfileId { get; set; }
        public int? WorkHours { get; set; }
    }
}
