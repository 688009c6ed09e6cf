/*
 * Records the creation of a work request: its type, the related entity, whether it asks for a
 * deletion, the sender and receiver, and the company and employee.
 */
using System;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events.App
{
    public class WorkRequestCreated : BaseEvent, IPeopleEvent
    {
        public WorkRequestCreated()
        {
        }

        /// <summary>
        /// The profileId defaults to null, so callers that omit it pass null on to BaseEvent.
        /// </summary>
        public WorkRequestCreated(Guid entityId, long accountId, Guid? profileId=null) : base(entityId, "WorkRequest", "WorkRequestCreated", accountId, profileId)
        {
        }

        public WorkRequestType RequestType { get; set; }

        public Guid RelatedEntityId { get; set; }

        public bool IsDeletion { get; set; }

        public long SenderId { get; set; }

        public string SenderName { get; set; }

        public long ReceiverId { get; set; }

        public string ReceiverName { get; set; }

        public Guid CompanyId { get; set; }

        public Guid EmployeeId { get; set; }
    }
}
