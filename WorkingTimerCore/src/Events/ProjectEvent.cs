/*
 * Base project event that copies the caller's event id, type string, project id and account into
 * BaseEvent fields, with EntityType "project".
 */
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class ProjectEvent : BaseEvent, IWtEvent
    {
        public ProjectEvent(Guid eventId, string eventType, Guid id, long accountId) 
        {
            EventId = eventId;
            EventType = eventType;
            EntityType = "project";
            EntityId = id;
            AccountId = accountId;
        }
        
        public ProjectEvent() { }
    }

}
