/*
 * Tag deletion event; it generates its event id and carries only the tag id.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class TagDeleted : TagEvent
    {
        public TagDeleted() { }

        public TagDeleted(Guid id, long accountId) : base(NewId.NextGuid(), nameof(TagDeleted), id, accountId) { }
    }
}
