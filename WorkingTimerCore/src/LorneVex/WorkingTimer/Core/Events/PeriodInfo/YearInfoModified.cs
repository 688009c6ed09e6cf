/*
 * Event marking a profile's year data as changed, carrying the year and remaining vacation.
 */
using System;

namespace LorneVex.WorkingTimer.Core.Events.PeriodInfo
{
    public class YearInfoModified : PeriodInfoEvent
    {
        /// <summary>
        /// Passes the literal "year" to the PeriodInfoEvent base.
        /// </summary>
        public YearInfoModified(long accountId, Guid profileGuid, int year) : base(accountId, profileGuid, "year")
        {
            Year = year;
        }
        public YearInfoModified() : base() { }

        public int Year { get; set; }
        public decimal RemainingVacation { get; set; }
    }
}
