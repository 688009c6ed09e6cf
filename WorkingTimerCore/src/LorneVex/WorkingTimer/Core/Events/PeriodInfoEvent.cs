/*
 * Base period-info event that fills in its identity fields, the profile and a period type string
 * such as "day".
 */
using System;
using MassTransit;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace LorneVex.WorkingTimer.Core.Events
{
    public class PeriodInfoEvent : BaseEvent, IWtEvent
    {
        public const string EVENT_TYPE = "PeriodInfoModified";

        public PeriodInfoEvent(long accountId, Guid profileGuid, string periodType)
        {
            EventId = NewId.NextGuid();
            EntityType = "periodInfo";
            // Every subclass shares this single event type, and PeriodType tells the periods
            // apart.
            EventType = EVENT_TYPE;
            AccountId = accountId;
            // Reassigns the Timestamp that the BaseEvent initializer already set.
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            ProfileGuid = profileGuid;
            // A fresh entity id on each event, so two events for the same period never share an
            // EntityId.
            EntityId = NewId.NextGuid();

            PeriodType = periodType;
        }

        public PeriodInfoEvent()
        {

        }

        public String PeriodType { get; set; }
    }
}
