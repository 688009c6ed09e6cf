/*
 * Records that a work request moved to a new state, with a comment and the sender's numeric id and
 * name.
 */
using System;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events.App.Company
{
    public class WorkRequestStateChanged : BaseEvent, IPeopleEvent
    {

        public WorkRequestStateChanged()
        {
        }

        /// <summary>
        /// Passes the request id and fixed type names to BaseEvent, and passes companyId as the
        /// fifth constructor argument.
        /// </summary>
        public WorkRequestStateChanged(Guid entityId, long accountId, Guid companyId) : base(entityId, "WorkRequest", "WorkRequestStateChanged", accountId, companyId)
        {
        }

        public WorkRequestState State { get; set; }

        public string Comment { get; set; }

        public long SenderId { get; set; }

        public string SenderName { get; set; }
    }
}
