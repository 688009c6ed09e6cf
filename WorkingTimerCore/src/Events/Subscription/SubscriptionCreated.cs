/*
 * Subscription event recording creation, and sets Type from the constructor argument.
 */
using System;
using LorneVex.Core.Interfaces;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Events.Domain;

namespace WorkingTimer.Core.Events.Subscription
{
    public class SubscriptionCreated : SubscriptionEvent
    {
        public SubscriptionCreated(Guid id, long accountId, SubscriptionType type) : base("SubscriptionCreated", accountId, id)
        {
            Type = type;
        }
    }
}
