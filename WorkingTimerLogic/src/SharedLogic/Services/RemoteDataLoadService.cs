/*
 * Downloads holidays for one month and country from the meta info API, saves them in the holiday
 * store and signals OnHolidaysLoadedObservable. A preference entry per month, year and country
 * holds the time of the last successful load, so repeat requests within 10 minutes are skipped.
 */
using System;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.Observables;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using LorneVex.Core.Mobile.Interfaces;
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.Services
{
    public class RemoteDataLoadService
    {
        #region Fields

        private const string PREFS_LAST_ATTEMPT_KEY = "last_attempt_holidays_";

        private readonly MetaInfoApiGate _apiGate;
        private readonly IHolidayStore _holidayStore;
        private readonly IPreferenceStore _prefStore;
        private readonly OnHolidaysLoadedObservable _holidayObs;
        private readonly IAnalytics _analytics;
        private readonly IConnectionValidator _connValidator;

        #endregion

        #region Constructors

        public RemoteDataLoadService(MetaInfoApiGate apiGate, IHolidayStore holidayStore, IPreferenceStore prefStore, OnHolidaysLoadedObservable holidayObs, IAnalytics analytics, IConnectionValidator connValidator)
        {
            _apiGate = apiGate;
            _holidayStore = holidayStore;
            _prefStore = prefStore;
            _holidayObs = holidayObs;
            _analytics = analytics;
            _connValidator = connValidator;
        }

        #endregion

        #region Public methods

        public async Task LoadHolidaysAsync(int year, int month, string countryCode)
        {
            // A zero year or month, an empty country code or no connection returns silently
            // without touching preferences.
            if (year == 0 || month == 0 || string.IsNullOrEmpty(countryCode) || !await _connValidator.IsConnected())
                return;

            // The key is the prefix followed by month/year/countryCode, so each combination keeps
            // its own timestamp in Unix seconds.
            var prefsKey = $"{PREFS_LAST_ATTEMPT_KEY}{month}/{year}/{countryCode}";
            var lastLoadHolidayTime = _prefStore.GetValue(prefsKey, 0L);
            if (lastLoadHolidayTime > 0L)
            {
                var now = DateTimeOffset.Now;
                var lastTime = DateTimeOffset.FromUnixTimeSeconds(lastLoadHolidayTime);
                // E.g. a load stamped 6 minutes ago returns here; at 10 minutes or more the API is
                // called again.
                if ((now - lastTime).TotalMinutes < 10d)
                {
                    return;
                }
            }
            try
            {
                var holidays = await _apiGate.GetHolidays(year, month, countryCode);
                if (holidays == null)
                {
                    return;
                }
                var holiday = new Holiday
                {
                    CountryCode = countryCode,
                    HolidayData = holidays,
                    Month = month,
                    Year = year
                };
                await _holidayStore.Set(holiday);
                // The timestamp is written only after the store succeeds, so a null result or an
                // exception lets the next call retry at once.
                _prefStore.SetValue(prefsKey, DateTimeOffset.Now.ToUnixTimeSeconds());
                // Observers are notified only after the holidays have been stored.
                await _holidayObs.Notify(0);
            }
            catch (Exception e)
            {
                _analytics.TrackException(e);
            }
        }

        #endregion
    }
}
