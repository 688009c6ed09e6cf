/*
 * Turns a CompanyCreated event into a new Company model, saves it through ICompanyStore within the
 * handler's DbConnection, and then returns 0. Each address, contact and tax field is copied as it
 * is; only EntityId changes form, being stored as its string.
 */
using System.Threading.Tasks;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class CompanyCreatedHandler : BaseWTEventHandler<CompanyCreated>
    {
        private readonly ICompanyStore _store;

        public override int Version => 1;

        public CompanyCreatedHandler(ICompanyStore store)
        {
            _store = store;
        }

        public override async Task<long> Handle(CompanyCreated @event)
        {
            // No Id is set here, unlike in the modify handler, so the model keeps its default Id.
            await _store.SetCompany(new Company
            {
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
                Zip = @event.Zip
            }, false, true, DbConnection);

            return 0;
        }
    }
}
