/*
 * Builds the dashboard figures for the selected profile's current period: worked hours, overtime
 * and money from the month summary, plus remaining vacation. Hours and overtime are cut to the
 * profile's rounding step when one is set.
 */
using System;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedLogic.Logic;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.ViewModels;
using WorkingTimerApp.Core.Queries;
using WorkingTimerApp.Core.Extensions;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.QueryHandlers
{
    public class DashboardQueryHandler : IQueryHandler<DashboardQuery, DashboardViewModel>
    {
        #region Fields

        private readonly Identity _identity;
        private readonly WorkDayManager _workDayManager;
        private readonly FinancesManager _finManager;
        private readonly PeriodInfoManager _periodInfoManager;
        private readonly IAnalytics _analytics;

        #endregion

        public DashboardQueryHandler(Identity identity, WorkDayManager workDayManager, FinancesManager finManager, PeriodInfoManager periodInfoManager, IAnalytics analytics)
        {
            _identity = identity;
            _workDayManager = workDayManager;
            _finManager = finManager;
            _periodInfoManager = periodInfoManager;
            _analytics = analytics;
        }

        public async Task<DashboardViewModel> HandleAsync(DashboardQuery query)
        {
            // No profiles or no selected profile yields null rather than an empty view model.
            if (!_identity.HasAnyProfiles)
            {
                return null;
            }

            var profile = _identity.SelectedProfile;
            if (profile == null)
            {
                return null;
            }
            try
            {
                var period = profile.GetCurrentFirstDayOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
                // LoadMonthData returns a pair; only its second item, the month summary, is used
                // here.
                var summary = (await _workDayManager.LoadMonthData(profile, period, _finManager, _periodInfoManager)).Item2;
                var worked = summary.Hours;
                var overtime = summary.Overtime;

                var timeRound = profile.TimeRound;
                if (timeRound > 0)
                {
                    // Sets each value to (value / timeRound) * timeRound; with integer operands
                    // this rounds down to a multiple, e.g. 125 with timeRound 15 gives 8 * 15 =
                    // 120. A timeRound of 0 or less leaves the values untouched.
                    worked -= worked - (worked / timeRound) * timeRound;
                    overtime -= overtime - (overtime / timeRound) * timeRound;
                }

                var vacation = await _periodInfoManager.CalculateRemainingVacation();
                return new DashboardViewModel
                {
                    Vacation = vacation,
                    Hours = worked,
                    Overtime = overtime,
                    Money = summary.Money
                };
            }
            catch (Exception e)
            {
                // Any failure is reported to analytics and the caller gets null, the same as when
                // no profile exists.
                _analytics.TrackException(e);
            }
            return null;
        }
    }
}
