/*
 * Applies a finance-model change event to the local store. It finds the profile by GUID, takes
 * that profile's first stored finance model or creates a new one, overwrites the rates and shift
 * flag from the event, saves the model and notifies finance-model observers. It returns 1 when the
 * profile is unknown and 0 after a save.
 */
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class FinanceModelModifiedHandler : BaseWTEventHandler<FinanceModelModified>
    {
        private readonly IProfileStore _profileStore;
        private readonly IFinanceModelsStore _finModelStore;
        private readonly FinanceModelSyncObservable _finModelObs;

        public override int Version => 1;

        public FinanceModelModifiedHandler(
            IProfileStore profileStore, IFinanceModelsStore finModelStore, FinanceModelSyncObservable finModelObs)
        {
            _finModelStore = finModelStore;
            _profileStore = profileStore;
            _finModelObs = finModelObs;
        }

        public override async Task<long> Handle(FinanceModelModified @event)
        {
            var profile = await this._profileStore.GetProfile(@event.ProfileGuid);
            if (profile == null)
            {
                return 1;
            }

            // Only the first model per profile is updated. If the store returns null or an empty
            // list, a fresh model is created instead.
            var fins = await this._finModelStore.GetModelsByProfile(profile.Id);
            var finModel = fins?.FirstOrDefault();

            if (finModel == null)
            {
                finModel = new FinanceModel();
            }

            finModel.ProfileId = profile.Id;
            finModel.Holiday = @event.Holiday;
            finModel.OverTime = @event.OverTime;
            finModel.ProfileId = profile.Id;
            finModel.Regular = @event.Regular;
            finModel.Saturday = @event.Saturday;
            finModel.ShiftAfternoon = @event.ShiftAfternoon;
            finModel.ShiftNight = @event.ShiftNight;
            finModel.Sunday = @event.Sunday;
            finModel.UseShifts = @event.UseShifts;

            // The Id returned by the store is written back before observers are notified, so a
            // newly created model reaches them with its stored key rather than a default.
            finModel.Id = await this._finModelStore.SetFinanceModel(finModel, false, true, this.DbConnection);
            await this._finModelObs.Notify(finModel);

            return 0;
        }
    }
}
