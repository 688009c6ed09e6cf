/*
 * Project event recording that a project was deleted, carrying no payload.
 */
using System;
using MassTransit;

namespace WorkingTimer.Core.Events.Project
{
    public class ProjectDeleted : ProjectEvent
    {
        public ProjectDeleted()
        {

        }

        public ProjectDeleted(Guid projectGuid, long accountId) : base(NewId.NextGuid(), "ProjectDeleted", projectGuid, accountId)
        {

        }
    }
}
