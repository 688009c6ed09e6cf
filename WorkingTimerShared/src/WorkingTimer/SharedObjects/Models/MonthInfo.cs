/*
 * Month-level PeriodInfo row that stores transferred overtime as text in Info. TransferredOvertime
 * is not a column and is set only by the four-argument constructor; nothing here parses Info back
 * into it.
 */
using SQLite;
using LorneVex.WorkingTimer.Core.Models;

namespace WorkingTimer.SharedObjects.Models
{
    [Table("period_info")]
    public class MonthInfo : PeriodInfo
    {
        [Ignore]
        public decimal TransferredOvertime { get; set; }
        public MonthInfo(long profileId, int year, int month, decimal transferredOvertime) : base(profileId, year)
        {
            this.TransferredOvertime = transferredOvertime;
            Info = transferredOvertime.ToString();
            Month = month;
        }

        public MonthInfo()
        {
        }
    }
}
