/*
 * Pay rates for one profile: regular, overtime, Saturday, Sunday and holiday amounts, plus
 * afternoon and night shift rates and a UseShifts flag.
 */
using System;

namespace WorkingTimer.Core.Models
{
    public class FinanceModel : BaseModel
    {
        public Guid ProfileGuid { get; set; }
        public decimal Regular { get; set; }
        public decimal OverTime { get; set; }
        public decimal Saturday { get; set; }
        public decimal Sunday { get; set; }
        public decimal Holiday { get; set; }
        public bool UseShifts { get; set; }
        public decimal ShiftAfternoon { get; set; }
        public decimal ShiftNight { get; set; }
    }
}
