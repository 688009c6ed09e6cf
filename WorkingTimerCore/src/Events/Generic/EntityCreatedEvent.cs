/*
 * Generic creation event for any entity type, with a list of property values.
 */
using System;
using System.Collections.Generic;
using MassTransit;

namespace WorkingTimer.Core.Events.Generic
{
    public class EntityCreatedEvent : BaseEvent
    {
        public List<PropertyModification> PropertyModifications { get; set; } = new List<PropertyModification>();

        /// <summary>
        /// The event type is the entity type with "Created" appended, so "Project" becomes
        /// "ProjectCreated".
        /// </summary>
        public EntityCreatedEvent(Guid entityId, string entityType, long accountId, Guid? profileId=null) : base(entityId, entityType, entityType+"Created", accountId, profileId)
        {

        }

        public EntityCreatedEvent()
        {

        }
    }
}
