/*
 * Shared base for company-employee events: the constructor fills the common identifiers and a
 * fresh MassTransit id, and subclasses add the payload.
 */
using MassTransit;
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public abstract class CompanyEmployeeEvent : BaseEvent, IPeopleEvent
    {
        public CompanyEmployeeEvent(Guid entityId, Guid companyId, string eventType, long accountId)
        {
            EntityId = entityId;
            CompanyId = companyId;
            AccountId = accountId;
            EventType = eventType;
            EventId = NewId.NextGuid();
            EntityType = "companyEmployee";
            // ProfileGuid takes the company id, so these events are keyed by company rather than
            // by an individual profile.
            ProfileGuid = companyId;
        }
        public Guid CompanyId { get; set; }
        
        //Required for serialization/deserialization
        public CompanyEmployeeEvent() { }
    }
}
