/*
 * Base customer event that copies the caller's event id, type, customer id and account into
 * BaseEvent fields, with EntityType "customer".
 */
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class CustomerEvent: BaseEvent, IWtEvent
    {
        public CustomerEvent(Guid eventId, string eventType, Guid id, long accountId)
        {
            EventId = eventId;
            EventType = eventType;
            EntityType = "customer";
            EntityId = id;
            AccountId = accountId;
        }
        
        public CustomerEvent() { }
    }

}
