/*
 * Period-info event for one calendar day, with optional work hours.
 */
using System;
using LorneVex.WorkingTimer.Core.Events;

namespace WorkingTimer.Core.Events.PeriodInfo
{
    public class DayInfoModified : PeriodInfoEvent
    {
        public DayInfoModified(long accountId, Guid profileGuid, int year, int month, int day) : base(accountId, profileGuid, "day")
        {
            Month = month;
            Year = year;
            Day = day;
        }

        public DayInfoModified()
        {
        }

        public int Month { get; set; }

        public int Year { get; set; }

        public int Day { get; set; }

        /// <summary>
        /// Nullable, so an event can leave the day's work hours unset.
        /// </summary>
        public int? WorkHours { get; set; }
    }
}
