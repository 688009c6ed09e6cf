/*
 * Event for a change to period data, addressed by year, month and day, with overtime, vacation and
 * optional work hours.
 */
using System;
using WorkingTimer.Core.Events.Generic;

namespace LorneVex.WorkingTimer.Core.Events
{
    public class PeriodInfoModified : BaseEvent
    {
        /// <summary>
        /// EntityType is always "periodInfo"; the payload properties stay at their defaults until
        /// set.
        /// </summary>
        public PeriodInfoModified(Guid eventId, string eventType, Guid profileGuid, Guid entityId, long accountId)
        {
            EventId = eventId;
            EventType = eventType;
            ProfileGuid = profileGuid;
            EntityType = "periodInfo";
            EntityId = entityId;
            AccountId = accountId;
        }
        public PeriodInfoModified() { }
        public long TransferredOvertime { get; set; }
        public decimal RemainingVacation { get; set; }
        /// <summary>
        /// Nullable, so it stays null when not assigned.
        /// </summary>
        public int? WorkHours { get; set; }
        public int Year { get; set; }
        /// <summary>
        /// Month and Day read 0 when not assigned.
        /// </summary>
        public int Month { get; set; }
        public int Day { get; set; }
    }
}
