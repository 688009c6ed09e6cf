/*
 * Event for a deleted work request, with entity type fixed as WorkRequest. Its event type is
 * nameof the class, so renaming the class changes the stored string.
 */
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimerApp.Core.Events
{
    public class WorkRequestDeleted : BaseEvent, IPeopleEvent
    {
        public WorkRequestDeleted()
        {
        }

        public WorkRequestDeleted(Guid entityId, long accountId, Guid companyId) : 
            base(entityId, "WorkRequest", nameof(WorkRequestDeleted), accountId, companyId)
        {
        }
    }
}
