/*
 * Base finance-model event: the given id becomes EventId and the profile guid becomes ProfileGuid,
 * with EntityType "financeModel".
 */
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public abstract class FinanceModelEvent : BaseEvent, IWtEvent
    {
        /// <summary>
        /// The eventType string comes from the subclass; for example, FinanceModelDeleted passes
        /// "FinanceModelDeleted".
        /// </summary>
        public FinanceModelEvent(Guid id, Guid profileGuid, string eventType, long accountId)
        {
            EventId = id;
            EntityType = "financeModel";
            EventType = eventType;
            ProfileGuid = profileGuid;
            AccountId = accountId;
        }

        //Required for serialization/deserialization
        public FinanceModelEvent() { }
    }
}
