/*
 * Per-month data for a profile, located by year and month, holding the overtime carried over.
 */
using System;

namespace WorkingTimer.Core.Models
{
    public class MonthInfo : BaseModel
    {
        public int Month { get; set; }
        public int Year { get; set; }
        public Guid ProfileId { get; set; }
        public decimal TransferredOvertime { get; set; }
    }
}
