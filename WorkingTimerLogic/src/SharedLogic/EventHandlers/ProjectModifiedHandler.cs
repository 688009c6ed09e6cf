/*
 * Handles a ProjectModified event as an upsert. It loads the project with the event's EntityId on
 * the handler's DbConnection, or creates a new Project when none is found. It copies ten fields
 * from the event onto that project and saves it with SetProject on the same connection, then
 * returns 0.
 */
using System.Threading.Tasks;
using WorkingTimer.Core.Models;
using WorkingTimer.Core.Events.Project;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    /// <summary>
    /// Upserts a project keyed by EntityId.
    /// </summary>
    public class ProjectModifiedHandler : BaseWTEventHandler<ProjectModified>
    {
        private readonly IProjectStore _projectStore;

        public override int Version => 1;

        public ProjectModifiedHandler(IProjectStore projectStore)
        {
            _projectStore = projectStore;
        }

        public override async Task<long> Handle(ProjectModified @event)
        {
            var existingProject = await _projectStore.Get(@event.EntityId, DbConnection);

            // When the project already exists, the event's field values are applied to the
            // stored project before it is saved back.
            var update = existingProject ?? new Project();
            // Each listed field takes the event's value as it is, so a null in the event replaces
            // the stored value, while fields not listed keep their stored values on an existing
            // project.
            update.AccountId = @event.AccountId;
            update.Budget = @event.Budget;
            update.CustomerGuid = @event.CustomerGuid;
            update.Deadline = @event.Deadline;
            update.Desc = @event.Desc;
            // Setting EntityId gives a newly created project the key that Get looks it up by.
            update.EntityId = @event.EntityId;
            update.FiscalYear = @event.FiscalYear;
            update.IsArchived = @event.IsArchived;
            update.Name = @event.Name;
            update.Start = @event.Start;

            await _projectStore.SetProject(update, false, true, DbConnection);

            return 0;
        }
    }
}
