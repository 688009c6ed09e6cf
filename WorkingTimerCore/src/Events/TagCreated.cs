/*
 * Tag creation event with a generated event id, carrying a name, a description and an IsCompany
 * flag that are set after construction.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class TagCreated : TagEvent
    {
        public TagCreated() { }

        public TagCreated(Guid tagId, long accountId) : base(NewId.NextGuid(), nameof(TagCreated), tagId, accountId) { }

        public string Name { get; set; }

        public string Description { get; set; }
        
        public bool IsCompany { get; set; }
    }
}
