/*
 * Tag event linking a tag to a project, with a generated event id; the tag is EntityId and the
 * project id travels as a string.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class TagAddedToProject : TagEvent
    {
        public TagAddedToProject() { }

        public TagAddedToProject(Guid tagId, long accountId, string projectId) : base(NewId.NextGuid(), nameof(TagAddedToProject), tagId, accountId)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; set; }
    }
}
