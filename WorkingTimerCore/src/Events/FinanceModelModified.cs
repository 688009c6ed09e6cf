/*
 * Finance-model change event carrying the full set of rates and fixed-pay flags, the same fields
 * as FinanceModelCreated, at event version 2.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class FinanceModelModified : FinanceModelEvent
    {
        /// <summary>
        /// Takes the event id from the caller.
        /// </summary>
        public FinanceModelModified(Guid id, Guid profileGuid, long accountId)
            : base(id, profileGuid, "FinanceModelModified", accountId) { }

        /// <summary>
        /// Generates a fresh MassTransit id for the event, so each call yields a distinct EventId.
        /// </summary>
        public FinanceModelModified(Guid profileGuid, long accountId)
            : base(NewId.NextGuid(), profileGuid, "FinanceModelModified", accountId) { }
        
        //Required for serialization/deserialization
        public FinanceModelModified() { }


        /// <summary>
        /// Version 2, matching FinanceModelCreated.
        /// </summary>
        public override int Version => 2;

        public decimal Regular { get; set; }
        public decimal OverTime { get; set; }
        public decimal Saturday { get; set; }
        public decimal Sunday { get; set; }
        public decimal Holiday { get; set; }
        
        /// <summary>
        /// Kept as a settable property despite the [Obsolete] mark.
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
