/*
 * Applies a CompanyModified event by building a complete Company from the event's fields and
 * saving it through ICompanyStore within the handler's DbConnection. The company already stored
 * under the event's EntityId is read first, and only its local Id is taken from it.
 */
using System.Threading.Tasks;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class CompanyModifiedHandler : BaseWTEventHandler<CompanyModified>
    {
        private readonly ICompanyStore _store;

        public override int Version => 1;

        public CompanyModifiedHandler(ICompanyStore store)
        {
            _store = store;
        }

        public override async Task<long> Handle(CompanyModified @event)
        {
            var company = await _store.GetCompany(@event.EntityId, null);

            var update = new Company
            {
                Id = company?.Id ?? 0,
                AccountId = @event.AccountId,
                City = @event.City,
                Country = @event.Country,
                Email = @event.Email,
                EntityId = @event.EntityId.ToString(),
                IC = @event.IC,
                Name = @event.Name,
                Phone = @event.Phone,
                Street = @event.Street,
                Street2 = @event.Street2,
                Timestamp = @event.Timestamp,
                VAT = @event.VAT,
                Zip = @event.Zip,
            };

            await _store.SetCompany(update, false, true, DbConnection);

            return 0;
        }
    }
}
