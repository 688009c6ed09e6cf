/*
 * Tag change event carrying the new name, description and IsCompany flag, with a freshly generated
 * event id.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class TagModified : TagEvent
    {
        public TagModified() { }

        public TagModified(Guid id, long accountId) : base(NewId.NextGuid(), nameof(TagModified), id, accountId) { }

        public string Name { get; set; }

        public string Description { get; set; }
        
        public bool IsCompany { get; set; }
    }
}
