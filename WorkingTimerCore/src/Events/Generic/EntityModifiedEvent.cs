/*
 * Generic modification event for any entity type, with its changed properties and a flag that says
 * whether to create the entity when it is missing.
 */
using System;
using System.Collections.Generic;
using MassTransit;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events.Generic
{
    public class EntityModifiedEvent : BaseEvent
    {
        public List<PropertyModification> PropertyModifications { get; set; } = new List<PropertyModification>();

        /// <summary>
        /// Defaults to true, so a consumer sees creation allowed unless the sender clears it.
        /// </summary>
        public bool CreateIfNull { get; set; } = true;

        public EntityModifiedEvent(Guid entityId, string entityType, long accountId, Guid? profileId=null) : base(entityId, entityType, entityType+"Modified", accountId, profileId)
        {
    
        }

        public EntityModifiedEvent()
        {

        }
    }
}
