/*
 * Base company event: the constructor generates a new event id and uses the company guid as both
 * EntityId and ProfileGuid, with EntityType "company".
 */
using MassTransit;
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class CompanyEvent : BaseEvent, IPeopleEvent
    {
        /// <summary>
        /// eventType is stored as given, so each subclass passes its own name; for example,
        /// CompanyDeleted passes "CompanyDeleted".
        /// </summary>
        public CompanyEvent(Guid companyGuid, string eventType, long accountId)
        {
            EventId = NewId.NextGuid();
            EntityType = "company";
            EventType = eventType;
            EntityId = companyGuid;
            AccountId = accountId;
            ProfileGuid = companyGuid;
        }
        
        //Required for serialization/deserialization
        public CompanyEvent() { }
    }
}
