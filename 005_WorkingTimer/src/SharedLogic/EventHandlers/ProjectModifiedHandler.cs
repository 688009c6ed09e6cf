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

            // When the project already exists, it is saved back as stored and the event's field
            // values are not applied to it.
            var update = existingProject ?? new Project
            {
                AccountId = @event.AccountId,
                Budget = @event.Budget,
                CustomerGuid = @event.CustomerGuid,
                Deadline = @event.Deadline,
                Desc = @event.Desc,
                EntityId = @event.EntityId,
                FiscalYear = @event.FiscalYear,
                IsArchived = @event.IsArchived,
                Name = @event.Name,
                Start = @event.Start
            };

            await _projectStore.SetProject(update, false, true, DbConnection);

            return 0;
        }
    }
}
