/*
 * Tag event unlinking a tag from a project, with a generated event id; the tag is EntityId and the
 * project id travels as a string.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class TagRemovedFromProject : TagEvent
    {
        public TagRemovedFromProject() { }

        public TagRemovedFromProject(Guid tagId, long accountId, string projectId) : base(NewId.NextGuid(), nameof(TagRemovedFromProject), tagId, accountId)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; set; }
    }
}
