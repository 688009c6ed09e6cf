/*
 * Deletes the employee named by a CompanyEmployeeRemoved event. It returns 0 whether an employee
 * was deleted or none was stored, so a repeated removal is not reported as a failure.
 */
using WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.EventHandlers.Companies
{
    public class CompanyEmployeeRemovedHandler : BaseWTEventHandler<CompanyEmployeeRemoved>
    {
        private readonly IEmployeesStore _store;

        public override int Version => 1;

        public CompanyEmployeeRemovedHandler(IEmployeesStore store) : base()
        {
            _store = store;
        }

        public override async Task<long> Handle(CompanyEmployeeRemoved @event)
        {
            var employee = await _store.GetEmployee(@event.EntityId);
            if (employee != null)
            {
                await _store.Delete(employee);
            }

            return 0;
        }
    }
}
