/*
 * Turns a ProjectCreated event into a Project model by copying its fields one to one, saves it
 * through IProjectStore.SetProject within the handler's DbConnection, and returns 0 once the save
 * finishes. Fields the event does not carry keep the defaults of Project.
 */
using System.Threading.Tasks;
using WorkingTimer.Core.Models;
using WorkingTimer.Core.Events.Project;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class ProjectCreatedHandler : BaseWTEventHandler<ProjectCreated>
    {
        private readonly IProjectStore _projectStore;

        public override int Version => 1;
               public ProjectCreatedHandler(IProjectStore projectStore)
        {
            _projectStore = projectStore;
        }

        public override async Task<long> Handle(ProjectCreated @event)
        {
            await _projectStore.SetProject(new Project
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
            }, false, true, DbConnection);

            return 0;
        }
    }
}
