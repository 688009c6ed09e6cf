/*
 * Handles a ProjectDeleted event by asking the project store to delete the project with the
 * event's EntityId, passing true and the handler's DbConnection, and then returns 0.
 */
using System.Threading.Tasks;
using WorkingTimer.Core.Events.Project;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    /// <summary>
    /// Deletes a project keyed by EventId, using the handler's DbConnection.
    /// </summary>
    public class ProjectDeletedHandler : BaseWTEventHandler<ProjectDeleted>
    {
        private readonly IProjectStore _projectStore;

        public override int Version => 1;
        
        public ProjectDeletedHandler(IProjectStore projectStore)
        {
            _projectStore = projectStore;
        }

        public override async Task<long> Handle(ProjectDeleted @event)
        {
            // No check is made first that the project exists, and any exception from Delete
            // propagates out of Handle.
            await _projectStore.Delete(@event.EntityId, true, DbConnection);

            return 0;
        }
    }
}
