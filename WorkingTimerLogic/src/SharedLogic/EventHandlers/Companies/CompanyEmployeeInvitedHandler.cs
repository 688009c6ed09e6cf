/*
 * Applies a CompanyEmployeeInvited event to local storage by adding the invited employee under the
 * signed-in account and recording a pending request addressed to that employee. An unknown company
 * gives 1. An employee already stored gives 0 without writing, so replaying the event adds nothing
 * twice.
 */
using WorkingTimer.Core.Events;
using WorkingTimer.Core.Enums;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using System;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.SharedObjects.Auth;

namespace WorkingTimer.SharedLogic.EventHandlers.Companies
{
    public class CompanyEmployeeInvitedHandler : BaseWTEventHandler<CompanyEmployeeInvited>
    {
        private readonly IEmployeesStore _store;
        private readonly ICompanyStore _companyStore;
        private readonly IRequestStore _requestStore;
        private readonly Identity _identity;

        public override int Version => 1;

        public CompanyEmployeeInvitedHandler(IEmployeesStore store, ICompanyStore companyStore, IRequestStore requestStore, Identity identity) : base()
        {
            _store = store;
            _companyStore = companyStore;
            _requestStore = requestStore;
            _identity = identity;
        }

        public override async Task<long> Handle(CompanyEmployeeInvited @event)
        {
            var company = await _companyStore.GetCompany(@event.CompanyId);
            if (company == null)
                return 1;

            var employee = await _store.GetEmployee(@event.EntityId);
            if (employee != null)
                return 0;

            // The local account id owns both the new employee and the request. The event's
            // AccountId is used only as SenderId.
            var accountId = _identity.GetUserId();
            employee = new Employee
            {
                EntityId = @event.EntityId.ToString(),
                AccountId = accountId,
                CompanyId = company.Id,
                Email = @event.EmployeeEmail,
            };

            // The employee is stored before the request is built, and the request's ReceiverId and
            // ReceiverName are read from that employee afterwards.
            await _store.SetEmployee(employee);

            // RequestType is the fixed value 10. Sender is the current account's name from
            // Identity.Account, which must be non-null at this point.
            var request = new Request
            {
                AccountId = accountId,
                EntityId = @event.EntityId,
                State = WorkRequestState.Pending,
                RequestType = 10,
                Sender = _identity.Account.GetName(),
                SenderId = @event.AccountId,
                Timestamp = @event.Timestamp,
                ReceiverId = employee.Id,
                ReceiverName = employee.GetName()
            };
            await _requestStore.Set(request);

            return 0;
        }
    }
}
