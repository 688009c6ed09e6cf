/*
 * Tag event unlinking a tag from a work record, with a generated event id; the tag is EntityId and
 * the work record id travels as a string.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class TagRemovedFromWorkRecord : TagEvent
    {
        public TagRemovedFromWorkRecord() { }

        public TagRemovedFromWorkRecord(Guid tagId, long accountId, string workRecordId) : base(NewId.NextGuid(), nameof(TagRemovedFromWorkRecord), tagId, accountId)
        {
            WorkRecordId = workRecordId;
        }

        public string WorkRecordId { get; set; }
    }
}
