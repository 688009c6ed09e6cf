/*
 * Stores the per-weekday working hours from a calendar-settings event on the matching profile. It
 * saves the calendar settings with the handler's connection and notifies profile observers. An
 * unknown profile GUID returns 1; success returns 0.
 */
using System.Threading.Tasks;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Events.Profile;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class ProfileCalendarSettingsUpdatedHandler : BaseWTEventHandler<ProfileCalendarSettingsUpdated>
    {
        readonly IProfileStore _profileStore;
        readonly ProfileSyncObservable _profileObs;

        public override int Version => 1;

        public ProfileCalendarSettingsUpdatedHandler(IProfileStore profileStore, ProfileSyncObservable profileObs)
        {
            _profileStore = profileStore;
            _profileObs = profileObs;
        }

        public override async Task<long> Handle(ProfileCalendarSettingsUpdated @event)
        {
            var profile = await _profileStore.GetProfile(@event.ProfileGuid);
            if (profile == null)
            {
                return 1;
            }

            // Hours are packed as seven comma-separated values in Sunday-to-Saturday order, so
            // Sunday 0, Monday to Friday 8 and Saturday 0 becomes "0,8,8,8,8,8,0".
            profile.WorkHoursPerDayStr = $"{@event.SundayWorkHours}," +
                                         $"{@event.MondayWorkHours}," +
                                         $"{@event.TuesdayWorkHours}," +
                                         $"{@event.WednesdayWorkHours}," +
                                         $"{@event.ThursdayWorkHours}," +
                                         $"{@event.FridayWorkHours}," +
                                         $"{@event.SaturdayWorkHours}";
            // Only the weekday string changes on the loaded profile before saving; its other
            // fields keep their stored values.
            await _profileStore.SaveCalendarSettings(profile, true, DbConnection);
            await _profileObs.Notify(profile);
            
            return 0;
        }
    }
}
