/*
 * Rebuilds a profile from a profile-modified event and the current user's id, saves it through the
 * store with the handler's connection and notifies profile observers. Unlike the other profile
 * handlers, it never returns 1: an unknown GUID leads to a save with Id 0.
 */
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class ProfileModifiedHandler : BaseWTEventHandler<ProfileModified>
    {
        readonly IProfileStore _profileStore;
        readonly Identity _identity;
        readonly ProfileSyncObservable _profileObs;

        public override int Version => 1;

        public ProfileModifiedHandler(IProfileStore profileStore, Identity identity,
            ProfileSyncObservable profileObs)
        {
            _profileStore = profileStore;
            _identity = identity;
            _profileObs = profileObs;
        }

        public override async Task<long> Handle(ProfileModified @event)
        {
            var oldProfile = await _profileStore.GetProfile(@event.ProfileGuid);

            // A new Profile is built rather than the loaded one being edited, so any stored field
            // not set here is not carried over. Only the Id is taken from the existing profile.
            var profile = new Profile
            {
                Id = oldProfile?.Id ?? 0,
                AccountId = _identity.GetUserId(),
                BreakTime = @event.BreakTime,
                CashPerHour = @event.CashPerHour,
                Holidays = @event.Holidays,
                Name = @event.Name,
                PlannedIn = @event.PlannedIn,
                PlannedOut = @event.PlannedOut,
                ProfileGuid = @event.ProfileGuid,
                TimeRound = @event.Timestamp,
                WeekStartDay = @event.WeekStartDay,
                WorkDaysFlags = @event.WorkDaysFlags,
                WorkPeriod = @event.WorkPeriod,
                Worktime = @event.Worktime,
                Currency = @event.Currency,
                Country = @event.Country,
                OvertimeFundRetention = @event.OvertimeFundRetention,
                SickDays = @event.SickDays,
                Type = @event.Type
            };

            await _profileStore.SetProfile(profile, false, true, connection: DbConnection);
            await _profileObs.Notify(profile);

            return 0;
        }
    }
}
