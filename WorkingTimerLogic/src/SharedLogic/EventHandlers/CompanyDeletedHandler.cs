/*
 * Removes the company named by a CompanyDeleted event from ICompanyStore within the handler's
 * DbConnection, and returns 0 once the delete has finished.
 */
using System.Threading.Tasks;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class CompanyDeletedHandler : BaseWTEventHandler<CompanyDeleted>
    {
        private readonly ICompanyStore _store;

        public override int Version => 1;

        public CompanyDeletedHandler(ICompanyStore store)
        {
            _store = store;
        }

        public override async Task<long> Handle(CompanyDeleted @event)
        {
            // The store is given EntityId here, not EventId.
            await _store.Delete(@event.EntityId, true,  DbConnection);

            return 0;
        }
    }
}
