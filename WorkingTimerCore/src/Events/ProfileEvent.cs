/*
 * Base profile event that stores the given event id, type, profile guid, entity id and account in
 * BaseEvent fields, with EntityType "profile".
 */
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public abstract class ProfileEvent : BaseEvent, IWtEvent
    {
        /// <summary>
        /// The argument order puts eventType second, before profileGuid; subclasses pass their
        /// literal name there.
        /// </summary>
        public ProfileEvent(Guid eventId, string eventType, Guid profileGuid, Guid entityId, long accountId)
        {
            EventId = eventId;
            EventType = eventType;
            ProfileGuid = profileGuid;
            EntityType = "profile";
            EntityId = entityId;
            AccountId = accountId;
        }

        //Required for serialization/deserialization
        public ProfileEvent() { }
    }
}
