/*
 * Marks the stored employee whose id matches the event's EntityId as confirmed and writes that
 * employee back through IEmployeesStore. If no employee is found, nothing is written and the
 * handler still returns 0.
 */
using System.Threading.Tasks;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;

namespace WorkingTimer.SharedLogic.EventHandlers.Companies
{
    public class CompanyEmployeeConfirmedHandler : BaseWTEventHandler<CompanyEmployeeConfirmed>
    {
        private readonly IEmployeesStore _store;

        public override int Version => 1;

        public CompanyEmployeeConfirmedHandler(IEmployeesStore store)
        {
            _store = store;
        }

        public override async Task<long> Handle(CompanyEmployeeConfirmed @event)
        {
            var employee = await _store.GetEmployee(@event.EntityId);

            if (employee != null)
            {
                employee.IsConfirmed = true;

                await _store.SetEmployee(employee);
            }

            return 0;
        }
    }
}
