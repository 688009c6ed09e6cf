/*
 * Base note event: copies the event id, type, profile, account and note id into BaseEvent fields
 * with EntityType "note", and adds Day, Month and Year integers.
 */
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public abstract class NoteEvent : BaseEvent, IWtEvent
    {
        public NoteEvent(Guid id, Guid profileGuid, string eventType, long accountId, Guid entityId)
        {
            EventId = id;
            EntityType = "note";
            EventType = eventType;
            ProfileGuid = profileGuid;
            AccountId = accountId;
            EntityId = entityId;
        }

        //Required for serialization/deserialization
        public NoteEvent() { }

        public int Day { get; set; }

        public int Month { get; set; }

        public int Year { get; set; }
    }
}
