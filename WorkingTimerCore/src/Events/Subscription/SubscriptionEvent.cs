/*
 * Base for subscription domain events, fixing the entity type to "subscription" and holding the
 * subscription type.
 */
using System;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Events.Domain;

namespace WorkingTimer.Core.Events.Subscription
{
    public abstract class SubscriptionEvent : DomainEvent
    {
        /// <summary>
        /// Protected, so only subclasses build it, and each one supplies its own event type name.
        /// </summary>
        protected SubscriptionEvent(string eventType, long accountId, Guid entityId) : base(eventType, accountId, "subscription", entityId)
        {

        }

        //  Basic paramaters
        public SubscriptionType Type { get; set; }
    }
}
