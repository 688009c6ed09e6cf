/*
 * Subscription domain event that signals a deletion and carries only its id and account.
 */
using System;

namespace WorkingTimer.Core.Events.Domain.Subscription
{
    /// <summary>
    /// The base is fully qualified because it lives in a namespace this file does not import.
    /// </summary>
    public class SubscriptionDeleted : WorkingTimer.Core.Events.Subscription.SubscriptionEvent
    {
        public SubscriptionDeleted(Guid id, long accountId) : base("SubscriptionDeleted", accountId, id)
        {
            
        }
    }
}
