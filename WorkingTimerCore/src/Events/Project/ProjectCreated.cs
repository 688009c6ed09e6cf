/*
 * Project event carrying a new project's name, planned and actual dates, description, customer,
 * budget, archive flag and fiscal year.
 */
using System;
using MassTransit;

namespace WorkingTimer.Core.Events.Project
{
    public class ProjectCreated : ProjectEvent
    {
        public ProjectCreated()
        {

        }

        /// <summary>
        /// Each call generates a new event id, and the given id names the project.
        /// </summary>
        public ProjectCreated(Guid id, long accountId) : base(NewId.NextGuid(), "ProjectCreated", id, accountId)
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
