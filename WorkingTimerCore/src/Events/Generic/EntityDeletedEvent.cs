/*
 * Generic deletion event whose event type is the entity type with "Deleted" appended.
 */
using System;
using MassTransit;

namespace WorkingTimer.Core.Events.Generic
{
    public class EntityDeletedEvent : BaseEvent
    {
        public EntityDeletedEvent(Guid entityId, string entityType, long accountId, Guid? profileId=null) : base(entityId, entityType, entityType+"Deleted", accountId, profileId)
        {
    
        }

        public EntityDeletedEvent()
        {

        }
    }
}
