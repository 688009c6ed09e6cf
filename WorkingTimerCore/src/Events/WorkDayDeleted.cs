/*
 * Work-day event recording the removal of a work record.
 */
using System;
using MassTransit;

namespace WorkingTimer.Core.Events
{
    public class WorkDayDeleted : WorkDayEvent
    {
        public WorkDayDeleted(Guid id, Guid workDayGuid, Guid profileGuid, long accountId) : base(id, workDayGuid, profileGuid, "WorkDayDeleted", accountId)
        {
            
        }

        /// <summary>
        /// Generates only a new event id and reuses the given work-day id, unlike the
        /// WorkDayCreated shortcut, which also generates a new work-day id.
        /// </summary>
        public WorkDayDeleted(Guid workDayGuid, Guid profileGuid, long accountId) : this(NewId.NextGuid(), workDayGuid, profileGuid, accountId)
        {
        }

        public WorkDayDeleted()
        {

        }
    }
}
