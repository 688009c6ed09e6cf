/*
 * Event marking a profile's month data as changed, carrying month, year and a decimal
 * transferred-overtime amount.
 */
using System;

namespace LorneVex.WorkingTimer.Core.Events.PeriodInfo
{
    public class MonthInfoModified : PeriodInfoEvent
    {
        /// <summary>
        /// Passes the literal "month" to the PeriodInfoEvent base; TransferredOvertime is not set
        /// here.
        /// </summary>
        public MonthInfoModified(long accountId, Guid profileGuid, int month, int year) : base(accountId, profileGuid, "month")
        {
            Month = month;
            Year = year;
        }
        public MonthInfoModified() : base() { }

        public int Month { get; set; }
        public int Year { get; set; }
        public decimal TransferredOvertime { get; set; }
    }
}
