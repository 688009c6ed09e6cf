/*
 * Project event that records an archive flag change for a project.
 */
using System;
using MassTransit;

namespace WorkingTimer.Core.Events.Project
{
    public class ProjectArchived : ProjectEvent
    {
        public ProjectArchived()
        {

        }

        public ProjectArchived(Guid projectGuid, long accountId) : base(NewId.NextGuid(), "ProjectArchived", projectGuid, accountId)
        {

        }

        /// <summary>
        /// Holds the resulting flag, and the event type name stays the same for either value.
        /// </summary>
        public bool IsArchived { get; set; }
    }
}
