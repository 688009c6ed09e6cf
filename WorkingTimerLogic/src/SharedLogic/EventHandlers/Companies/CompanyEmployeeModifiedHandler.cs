/*
 * Updates a stored employee from a CompanyEmployeeModified event and returns -1 when no employee
 * has the event's id. Email, first name and last name are all overwritten with the event values,
 * null ones included, while other fields are kept.
 */
using WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.EventHandlers.Companies
{
    public class CompanyEmployeeModifiedHandler : BaseWTEventHandler<CompanyEmployeeModified>
    {
        private readonly IEmployeesStore _store;

        public override int Version => 1;

        public CompanyEmployeeModifiedHandler(IEmployeesStore store) : base()
        {
            _store = store;
        }

        public override async Task<long> Handle(CompanyEmployeeModified @event)
        {
            var employee = await _store.GetEmployee(@event.EntityId);
            if (employee == null)
                return -1;

            employee.Email = @event.Email;
            employee.FirstName = @event.FirstName;
            employee.LastName = @event.LastName;

            // The change is saved back through SetEmployee, the same call the invite handler uses
            // to create employees.
            await _store.SetEmployee(employee);

            return 0;
        }
    }
}
