/*
 * Turns a profile-creation event into a new local profile. The event's settings are copied onto a
 * fresh Profile, but the owning account comes from the current identity rather than the event. The
 * profile is saved through the store on the handler's DbConnection, and then profile observers are
 * notified. Handle returns 0 whenever it completes.
 */
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    /// <summary>
    /// Builds a new local profile from an incoming creation event, owned by the signed-in user.
    /// </summary>
    public class ProfileCreatedHandler : BaseWTEventHandler<ProfileCreated>
    {
        readonly IProfileStore _profileStore;
        /// <summary>
        /// Supplies the account id for the new profile, so ownership follows whoever is signed in
        /// when the event is handled.
        /// </summary>
        readonly Identity _identity;
        readonly ProfileSyncObservable _profileObs;

        public override int Version => 1;

        public ProfileCreatedHandler(IProfileStore profileStore, Identity identity, ProfileSyncObservable profileObs)
        {
            _profileStore = profileStore;
            _identity = identity;
            _profileObs = profileObs;
        }

        /// <summary>
        /// No existing-profile check is done here; the store receives a profile with no id set.
        /// </summary>
        public override async Task<long> Handle(ProfileCreated @event)
        {
            var profile = new Profile
            {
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

            // Saving comes before notifying, so observers only hear of the profile after the store
            // call has completed; the write is flagged as coming from an event.
            await _profileStore.SetProfile(profile, isForce: false, isFromEvent: true, connection: DbConnection);
            await _profileObs.Notify(profile);
            
            return 0;
        }
    }
}
