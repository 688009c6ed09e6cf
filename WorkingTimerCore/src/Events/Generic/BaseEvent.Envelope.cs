using System;
using MassTransit;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events.Generic
{
    /// <summary>
    /// The event store finds event types as IWtEvent and the sync casts each handled event to it,
    /// so every BaseEvent is one. Each construction gets a new event id; the optional guid fills
    /// the profile slot.
    /// </summary>
    public abstract partial class BaseEvent : IWtEvent
    {
        protected BaseEvent(Guid entityId, string entityType, string eventType, long accountId, Guid? profileId = null)
        {
            EventId = NewId.NextGuid();
            EntityId = entityId;
            EntityType = entityType;
            EventType = eventType;
            AccountId = accountId;
            ProfileGuid = profileId ?? Guid.Empty;
        }
    }
}
