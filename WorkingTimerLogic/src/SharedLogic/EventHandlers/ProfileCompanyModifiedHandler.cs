/*
 * Moves a profile to another company. The profile found by the event's ProfileGuid gets the
 * event's CompanyId and CompanyName, is saved through IProfileStore within the handler's
 * DbConnection, and is then passed to ProfileSyncObservable. An unknown profile leads to no save
 * and no notification, and 0 is returned either way.
 */
using WorkingTimerApp.Core.Observables;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class ProfileCompanyModifiedHandler : BaseWTEventHandler<ProfileCompanyModified>
    {
        private readonly IProfileStore _profileStore;
        private readonly ProfileSyncObservable _profileObs;

        public override int Version => 1;

        public ProfileCompanyModifiedHandler(IProfileStore profileStore, ProfileSyncObservable profileObs)
        {
            _profileStore = profileStore;
            _profileObs = profileObs;
        }

        public override async Task<long> Handle(ProfileCompanyModified @event)
        {
            var profile = await _profileStore.GetProfile(@event.ProfileGuid);

            if (profile != null)
            {
                profile.CompanyId = @event.CompanyId;
                profile.CompanyName = @event.CompanyName;

                await _profileStore.SetProfile(profile, false, true, DbConnection);

                // Observers are notified only after the save has completed.
                await _profileObs.Notify(profile);
            }

            return 0;
        }
    }
}
