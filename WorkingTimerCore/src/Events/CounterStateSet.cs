/*
 * Event recording that a profile's counter was switched, with the work record id as EntityId, a
 * caller-supplied timestamp, and the on/off state and timezone.
 */
using MassTransit;
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class CounterStateSet : BaseEvent, IWtEvent
    {
        public CounterStateSet(Guid profileGuid, long accountId, long timestamp, Guid workRecordId)
        {
            EventId = NewId.NextGuid();
            ProfileGuid = profileGuid;
            EventType = "CounterStateSet";
            EntityType = "counter";
            AccountId = accountId;
            // The timestamp comes from the caller, not from the current clock.
            Timestamp = timestamp;
            EntityId = workRecordId;
        }

        //Required for serialization/deserialization
        public CounterStateSet() { }

        public bool IsOn { get; set; }

        /// <summary>
        /// The constructor leaves this null; only EntityId receives the work record id.
        /// </summary>
        public string WorkRecordId { get; set; }

        public int Timezone { get; set; }
    }
}
