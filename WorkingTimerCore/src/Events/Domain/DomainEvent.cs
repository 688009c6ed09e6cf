/*
 * Base type for domain events, which fills in the event identity fields that come from Event when
 * it is constructed.
 */
using System;
using MassTransit;
using LorneVex.Core.Interfaces;
using LorneVex.Core.Models;

namespace WorkingTimer.Core.Events.Domain
{
    public abstract class DomainEvent : Event, IDomainEvent
    {
        public DomainEvent(string eventType, long accountId, string entityType, Guid entityId)
        {
            // NewId.NextGuid from MassTransit gives each event its own id, ordered by creation.
            EventId = NewId.NextGuid();
            EntityId = entityId;
            EventType = eventType;
            EntityType = entityType;
            AccountId = accountId;
        }

        public long Id { get; set; }
    }
}
