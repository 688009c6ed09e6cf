/*
 * Tracks a profile's remaining vacation per year and its transferred overtime per month through
 * IPeriodInfoStore, and combines this with vacation entries from IWorkDaysStore.
 * GetRemainingVacation reads the current year's record and seeds it from profile.Holidays the
 * first time. CalculateRemainingVacation multiplies that count by profile.Worktime, subtracts what
 * GetUsedVacation sums, and clamps the result at zero. Transferred overtime is stored as a
 * MonthInfo and read back by parsing its Info text as a decimal.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Extensions;

namespace WorkingTimer.SharedLogic
{
    public class PeriodInfoManager
    {
        private readonly Identity _identity;
        private readonly IPeriodInfoStore _store;
        private readonly IWorkDaysStore _wdStore;

        public PeriodInfoManager(Identity identity,
                                 IPeriodInfoStore store,
                                 IWorkDaysStore wdStore)
        {
            _identity = identity;
            _store = store;
            _wdStore = wdStore;
        }

        public void SetRemainingVacation(long profileId, decimal val)
        {
            // Always keyed to the current local year, whatever the caller is editing.
            var yearInfo = new YearInfo(profileId, DateTimeOffset.Now.Year, val);
            _store.Set(yearInfo);
        }

        public async Task<int> GetRemainingVacation(Profile profile)
        {
            if (profile == null || profile.Id == 0L)
                return 0;

            var year = DateTimeOffset.Now.Year;
            var yearInfo = await _store.GetYear(profile.Id, year);
            // With no record for this year, one is created from profile.Holidays, but this call
            // still returns 0; later calls return the stored value.
            if (yearInfo == null)
            {
                yearInfo = new YearInfo(profile.Id, year, profile.Holidays);
                await _store.Set(yearInfo, true);
                return 0;
            }

            // The cast truncates any fraction, so 12.5 becomes 12.
            return (int)yearInfo.RemainingVacation;
        }

        public async Task<int> CalculateRemainingVacation()
        {
            var profile = _identity.SelectedProfile;
            if (profile == null || profile.Id == 0)
                return 0;

            var vac = await GetRemainingVacation(profile);

            var totalYearVacationInMinutes = await GetUsedVacation(profile);

            // For example, 20 stored, Worktime 8 and 24 used gives 20 * 8 - 24 = 136.
            vac = (int)(vac * profile.Worktime - totalYearVacationInMinutes);

            if (vac < 0)
                vac = 0;

            return vac;
        }

        public async Task<int> GetUsedVacation(Profile profile)
        {
            // Each vacation entry counts its GetHours() value, or the full profile.Worktime when
            // that is zero. The profile must be non-null because it is dereferenced here.
            return (int)(await _wdStore.GetVacations(DateTime.Now.Year, profile.Id)).Sum(v =>
            {
                var val = v.GetHours();
                if (val != 0)
                    return val;
                return profile.Worktime;
            });
        }

        public async Task<long> GetTransfarredOvertime(Profile profile, int year, int month)
        {
            // Only profiles with a monthly work period carry overtime over; all others get 0.
            if (profile == null || !profile.IsMonthWorkPeriod())
                return 0L;

            decimal tranOvert = 0;
            var wmInfo = await _store.GetMonth(profile.Id, year, month);
            // A missing record or text that does not parse leaves tranOvert at 0, because TryParse
            // sets it to zero on failure.
            if (wmInfo != null && decimal.TryParse(wmInfo.Info, out tranOvert))
            {
                if (tranOvert == decimal.Zero)
                    tranOvert = 0;
            }

            // ToInt64 truncates toward zero, so 90.7 becomes 90.
            return decimal.ToInt64(tranOvert);
        }

        public void SetTransfarredOvertime(long profileId, int year, int month, decimal overtime)
        {
            var monthInfo = new MonthInfo(profileId, year, month, overtime);
            _store.Set(monthInfo);
        }
    }
}
