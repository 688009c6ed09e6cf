using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

// WorkDay events represent what has happened to workDays
namespace WorkingTimer.Core.Events
{
    /// <summary>
    /// Base for work day events. The generic entity fields are filled so consumers can handle it
    /// like any entity event.
    /// </summary>
    public abstract class WorkDayEvent : BaseEvent, IWtEvent
    {
        protected WorkDayEvent(Guid id, Guid workDayGuid, Guid profileGuid, string eventType, long accountId)
        {
            EventId = id;
            ProfileGuid = profileGuid;
            EventType = eventType;
            EntityType = "workday";

            // EntityId always mirrors WorkDayGuid when built through this constructor. Keep them
            // equal when setting either one later.
            WorkDayGuid = workDayGuid;
            EntityId = workDayGuid;

            AccountId = accountId;
        }

        /// <summary>
        /// Parameterless so a serializer can rebuild the event; ids then stay empty until set.
        /// </summary>
        public WorkDayEvent()
        {

        }

        public Guid WorkDayGuid { get; set; }

        public Guid? RelatedWorkDayGuid { get; set; }

        // if this day was modified by Company, the Work Request ID is stored here
        public Guid? WorkRequestId { get; set; }
    }
}
