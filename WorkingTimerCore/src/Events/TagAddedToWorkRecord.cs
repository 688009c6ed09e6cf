/*
 * Tag event linking a tag to a work record, with a generated event id; the tag is EntityId and the
 * work record id travels as a string.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class TagAddedToWorkRecord : TagEvent
    {
        public TagAddedToWorkRecord() { }

        public TagAddedToWorkRecord(Guid tagId, long accountId, string workRecordId) : base(NewId.NextGuid(), nameof(TagAddedToWorkRecord), tagId, accountId)
        {
            WorkRecordId = workRecordId;
        }

        public string WorkRecordId { get; set; }
    }
}
