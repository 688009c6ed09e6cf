/*
 * Per-profile yearly record holding the remaining vacation balance for that year.
 */
using System;

namespace WorkingTimer.Core.Models
{
    public class YearInfo : BaseModel
    {
        public Guid ProfileId { get; set; }

        public int Year { get; set; }
        
        public decimal RemainingVacation { get; set; }
    }
}
