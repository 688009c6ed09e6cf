/*
 * Sends a month of work records to a recipient through ExportApiGate and keeps two preferences:
 * the last recipient address and a counter tied to the current calendar month. MakeEmailExport
 * saves the recipient, loads the month through WorkDayManager, converts each day to its API model
 * and raises the counter whenever the gate returns an empty result. CanExport lets standard
 * subscribers through and others only while the counter is at most EXPORT_MONTH_LIMIT. AddMoreTry
 * lowers the counter by one.
 */
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.ApiModels;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Extensions;

namespace WorkingTimer.SharedLogic.Logic
{
    public class WorkReportManager
    {
        const string PREFS = "export";
        const string PREFS_EMAIL = "email";
        const string PREFS_LIMIT = "month_limit";
        public const string FORMAT_EXCEL = "excel";
        public const string FORMAT_PDF = "pdf";

        /// <summary>
        /// CanExport still allows export when the counter equals this value, so it blocks only from
        /// 4 upward.
        /// </summary>
        const int EXPORT_MONTH_LIMIT = 3;

        private readonly WorkDayManager _workDayManager;
        private readonly IPreferenceStore _preferences;
        private readonly IAnalytics _analytics;
        private readonly IDeviceInfoProvider _infoProvider;
        private readonly Identity _identity;
        private readonly ExportApiGate _exportApiGate;
        private readonly FinancesManager _finManager;
        private readonly PeriodInfoManager _periodInfoManager;

        public WorkReportManager(
            WorkDayManager manager,
            IPreferenceStore preferences,
            IAnalytics analytics,
            IDeviceInfoProvider infoProvider,
            Identity identity,
            ExportApiGate exportApiGate,
            FinancesManager finManager,
            PeriodInfoManager periodInfoManager)
        {
            _workDayManager = manager;
            _preferences = preferences;
            _analytics = analytics;
            _infoProvider = infoProvider;
            _identity = identity;
            _exportApiGate = exportApiGate;
            _finManager = finManager;
            _periodInfoManager = periodInfoManager;
        }

        private void SaveEmail(string email)
        {
            _preferences.SetValues(new Dictionary<string, object>
            {
                { PREFS_EMAIL, email }
            });
        }

        public bool CanExport()
        {
            // The counter is read fresh on each call: 3 returns true, while 4 returns false unless
            // the subscription check passes.
            return _identity.IsSubscriptionStandard() || GetActualLimit() <= EXPORT_MONTH_LIMIT;
        }

        private int GetActualLimit()
        {
            int value = 0;

            // Stored as "count,month", e.g. "2,5"; the shortest valid form "0,1" has three
            // characters, which the length test requires.
            string stringValue = _preferences.GetValue<string>(PREFS_LIMIT, "");
            if (stringValue.Length > 2)
            {
                var pair = stringValue.Split(',');
                // int.Parse on a non-number, or a value with no comma, throws here; the catch logs
                // it and the count stays 0.
                try
                {
                    int month = int.Parse(pair[1]);
                    // A count saved in any other month yields 0, so the counter starts over each
                    // month.
                    if (DateTimeOffset.Now.Month == month)
                    {
                        value = int.Parse(pair[0]);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            return value;
        }
        private void SetActualLimit(int limit)
        {
            // Always stamps the current month, so any write replaces a stale month.
            var stringValue = limit.ToString() + ","
                + DateTimeOffset.Now.Month.ToString();

            _preferences.SetValues(new Dictionary<string, object>
            {
                { PREFS_LIMIT, stringValue }
            });
        }

        public void AddMoreTry()
        {
            // With a stale month the read gives 0 and -1 is written; the counter can go below
            // zero, leaving room for more exports.
            SetActualLimit(GetActualLimit() - 1);
        }

        public string GetEmail()
        {
            return _preferences.GetValue<string>(PREFS_EMAIL, "");
        }

        public async Task<string> MakeEmailExport(
            int month,
            int year,
            Profile profile,
            string profileName,
            string recipient,
            string note,
            bool sendWage,
            bool sendNotes,
            string exportFormat)
        {
            {
                // A null recipient, or one shorter than six characters, ends the call with an
                // empty string before analytics, loading or any counter change; a valid one is
                // saved first, even if the export later fails.
                if (recipient != null && recipient.Length >= 6)
                {
                    SaveEmail(recipient);
                }
                else
                {
                    return string.Empty;
                }
            }

            _analytics.TrackUXEvent("data_export", exportFormat);

            var model = new ExportModel(profile, note);
            // The export model gets the month lowered by one (5 becomes 4), while the period
            // lookup below uses the unshifted month.
            model.Month = month - 1;
            model.Year = year;
            model.Recipient = recipient;
            model.DeviceInfo = _infoProvider.Provide();
            model.ProfileName = profileName;
            model.Format = exportFormat;

            // The loading date is taken from the profile's period start for this year and month,
            // not built directly from them.
            var firstDate = profile.GetCurrentFirstDayOfPeriod(year, month);

            var workData = await _workDayManager.LoadMonthData(
                profile, 
                firstDate, 
                _finManager,
                _periodInfoManager);

            Dictionary<long, WorkDayGroup> workDays = workData.dict;
            WorkMonthSummary summary = workData.summary;

            if (sendWage)
            {
                // For example, money 1234.567 is written as 1234.57 followed by the profile
                // currency.
                model.Wage = string.Format("{0} {1}", decimal.Round(summary.Money, 2), profile.Currency);
            }

            model.WorkDays = new Dictionary<long, WorkDayGroupApiModel>();

            // Keys come from a dictionary, so Add cannot meet a duplicate; sendNotes is handed to
            // each day's constructor.
            foreach (var id in workDays.Keys)
            {
                var day = workDays[id];
                var newDay = new WorkDayGroupApiModel(day, profile, sendNotes);
                model.WorkDays.Add(id, newDay);
            }

            var result = await _exportApiGate.ExportWorkReport(model);

            // export negative
            if (string.IsNullOrEmpty(result))
            {
                // A null or empty result raises this month's counter, e.g. 2 becomes 3; a
                // non-empty result leaves it unchanged and is returned as is.
                int newLimit = GetActualLimit();
                SetActualLimit(++newLimit);
            }

            return result;
        }
    }
}
