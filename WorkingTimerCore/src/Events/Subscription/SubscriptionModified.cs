/*
 * Subscription event recording a change, carrying both the subscription type and its new state.
 */
using System;
using LorneVex.Core.Interfaces;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Events.Domain;

namespace WorkingTimer.Core.Events.Subscription
{
    public class SubscriptionModified : SubscriptionEvent
    {
        /// <summary>
        /// Sets both Type and State, unlike SubscriptionDeleted, which leaves Type at its default.
        /// </summary>
        public SubscriptionModified(Guid entityId, long accountId, SubscriptionType type, SubscriptionState state) : base("SubscriptionModified", accountId, entityId)
        {
            Type = type;
            State = state;
        }

        public SubscriptionState State { get; set; }
    }
}
