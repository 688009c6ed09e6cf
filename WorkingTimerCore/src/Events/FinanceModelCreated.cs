/*
 * Event carrying the pay rates and fixed-pay settings of a newly created finance model for a
 * profile, reported as version 2 of the event.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class FinanceModelCreated : FinanceModelEvent
    {
        public FinanceModelCreated(Guid id, Guid profileGuid, long accountId)
            : base(id, profileGuid, "FinanceModelCreated", accountId) { }

        //Required for serialization/deserialization
        public FinanceModelCreated() { }
        

        /// <summary>
        /// Overrides the base version with 2; FinanceModelModified reports the same value.
        /// </summary>
        public override int Version => 2;

        public decimal Regular { get; set; }
        public decimal OverTime { get; set; }
        public decimal Saturday { get; set; }
        public decimal Sunday { get; set; }
        public decimal Holiday { get; set; }
        
        /// <summary>
        /// Marked [Obsolete] but still a normal public property, so it continues to be set and
        /// carried.
        /// </summary>
        [Obsolete]public bool UseShifts { get; set; }
        
        public decimal ShiftAfternoon { get; set; }
        public decimal ShiftNight { get; set; }
        
        public decimal MoneyPerAPeriod { get; set; }
        public decimal MoneyPerADay { get; set; }
        public bool IsOvertimeIncludedPerAPeriod { get; set; }
        public bool IsOvertimeIncludedPerADay { get; set; }
    }
}
