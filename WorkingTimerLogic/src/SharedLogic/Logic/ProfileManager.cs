/*
 * Manages profiles through the profile store, and on deletion also removes the profile's work days
 * and updates the in-memory Identity. The Identity's profile list and selection are shared state,
 * so deleting must leave a valid profile selected when any remain. Creating or saving a profile
 * reports an analytics event before it is stored.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Enums;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using LorneVex.Core.Mobile.Interfaces;

namespace WorkingTimer.SharedLogic.Logic
{
    public class ProfileManager
    {
        private IProfileStore _dsProfile;
        private IWorkDaysStore _dsWorkDays;
        private IProjectStore _dsProjects;
        private Identity _identity;
        private IAnalytics _analytics;

        public ProfileManager(IProfileStore profileStore, IWorkDaysStore workDayStore, IProjectStore projectStore, Identity identity, IAnalytics analytics)
        {
            _dsProfile = profileStore;
            _dsWorkDays = workDayStore;
            _dsProjects = projectStore;
            _identity = identity;
            _analytics = analytics;
        }

        public Task<Profile> GetProfile(long id)
        {
            return _dsProfile.GetProfile(id);
        }

        public Task<IReadOnlyCollection<Profile>> GetAll()
        {
            return _dsProfile.GetAllProfiles();
        }

        public Task SetProfile(Profile profile)
        {
            // The event data is 1 when a positive Worktime is set and 0 otherwise, followed by the
            // work period.
            var form = profile.Worktime > 0 ? 1 : 0;
            _analytics.TrackEvent("profile_create", "data", $"{form},{profile.WorkPeriod}");

            return _dsProfile.SetProfile(profile);
        }

        public Task ChangeSelection(long id, bool isSelected)
        {
            return _dsProfile.ChangeSelection(id, isSelected);
        }

        /// <summary>
        /// Removes the profile from the store first and then its work days. The local Identity is
        /// updated only after both awaits succeed.
        /// </summary>
        public async Task Delete(long profileId)
        {
            await _dsProfile.DeleteProfile(profileId);
            await _dsWorkDays.DeleteWorkDayByProfile(profileId);

            var profile = _identity.Profiles.FirstOrDefault(p => p.Id == profileId);   //remove from local identity profiles
            if (profile != null)
                _identity.Profiles.Remove(profile);

            // Selects the first remaining profile; the loop returns after the first iteration, so
            // exactly one selection happens.
            if (_identity.HasAnyProfiles)       //we need to select new profile if there is any left
            {
                foreach (var p in _identity.Profiles)
                {
                    _identity.SelectProfile(p.Id);
                    return;
                }
            }
        }

        public Task SaveCalendarSettings(Profile profile)
        {
            return _dsProfile.SaveCalendarSettings(profile);
        }

        public Task<bool> CheckProfileName(string name)
        {
            return _dsProfile.CheckProfileName(name);
        }
    }

}
