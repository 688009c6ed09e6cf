/*
 * Sets the archive flag of the project matching the event's EntityId through
 * IProjectStore.SetArchived and returns 0. The flag is passed through as given, so an event with
 * IsArchived false stores false.
 */
using System.Threading.Tasks;
using WorkingTimer.Core.Events.Project;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class ProjectArchivedHandler : BaseWTEventHandler<ProjectArchived>
    {
        private readonly IProjectStore _projectStore;

        public override int Version => 1;
               public ProjectArchivedHandler(IProjectStore projectStore)
        {
            _projectStore = projectStore;
        }

        public override async Task<long> Handle(ProjectArchived @event)
        {
            await _projectStore.SetArchived(@event.EntityId, @event.IsArchived, true);

            return 0;
        }
    }
}
