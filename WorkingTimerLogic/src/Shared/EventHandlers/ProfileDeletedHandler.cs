/*
 * Deletes the profile named by a profile-deleted event and notifies profile observers with the
 * removed profile.
 */
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class ProfileDeletedHandler : BaseWTEventHandler<ProfileDeleted>
    {
        readonly IProfileStore _profileStore;
        readonly ProfileSyncObservable _profileObs;

        public override int Version => 1;

        public ProfileDeletedHandler(IProfileStore profileStore, ProfileSyncObservable profileObs)
        {
            _profileStore = profileStore;
            _profileObs = profileObs;
        }

        public override async Task<long> Handle(ProfileDeleted @event)
        {
            var oldProfile = await _profileStore.GetProfile(@event.ProfileGuid);
            if (oldProfile != null)
            {
                await _profileStore.DeleteProfile(oldProfile.Id, isFromEvent: true, connection: DbConnection);
                // Observers receive the profile as it was loaded before the deletion.
                await _profileObs.Notify(oldProfile);
            }
            
            // The handler returns 0 even when no profile matches the GUID, so a repeated delete
            // event finds nothing, changes nothing and sends no notification.
            return 0;
        }
    }
}
