/*
 * Finance-model deletion event; the caller provides the event id, profile and account, and nothing
 * else is carried.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class FinanceModelDeleted : FinanceModelEvent
    {
        public FinanceModelDeleted(Guid id, Guid profileGuid, long accountId)
            : base(id, profileGuid, "FinanceModelDeleted", accountId) { }

        //Required for serialization/deserialization
        public FinanceModelDeleted() { }
    }
}
