/*
 * Project event carrying the same full field set as ProjectCreated, with the project's new values.
 */
using System;
using MassTransit;

namespace WorkingTimer.Core.Events.Project
{
    public class ProjectModified : ProjectEvent
    {
        public ProjectModified()
        {

        }

        /// <summary>
        /// Generates a fresh event id on each call, while the id parameter names the existing
        /// project.
        /// </summary>
        public ProjectModified(Guid id, long accountId) : base(NewId.NextGuid(), "ProjectModified", id, accountId)
        {

        }

        public string Name { get; set; }

        public DateTimeOffset? Start { get; set; }

        public DateTimeOffset? Deadline { get; set; }

        public DateTimeOffset? ActualStart { get; set; }

        public DateTimeOffset? ActualEnd { get; set; }

        public string Desc { get; set; }

        public Guid? CustomerGuid { get; set; }

        public decimal? Budget { get; set; }

        public bool IsArchived { get; set; }

        public int FiscalYear { get; set; }
    }
}
