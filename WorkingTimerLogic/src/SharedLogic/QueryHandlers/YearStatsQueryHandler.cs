/*
 * Builds statistics for every period of a requested year for the selected profile, one model per
 * period. Periods are walked in order from the year's first period, and each model is created by
 * the factory and awaited before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedLogic.Factories;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Queries;
using WorkingTimerApp.Core.Extensions;

namespace WorkingTimer.SharedLogic.QueryHandlers
{
    public class YearStatsQueryHandler : IQueryHandler<YearStatsQuery, Dictionary<int, PeriodModel>>
    {
        private readonly WorkDayManager _wdManager;
        private readonly Identity _identity;
        private readonly MonthModelFactory _factory;

        public YearStatsQueryHandler(WorkDayManager wdManager, Identity identity, MonthModelFactory factory)
        {
            _wdManager = wdManager;
            _identity = identity;
            _factory = factory;
        }

        public async Task<Dictionary<int, PeriodModel>> HandleAsync(YearStatsQuery query)
        {
            var profile = _identity.SelectedProfile;
            var viewModels = new Dictionary<int, PeriodModel>();
            var periodsCount = profile.GetPeriodsCountInYear(query.Year);
            var period = profile.GetFirstDayOfPeriodInYear(query.Year);
            // Keys run from 1 to periodsCount, e.g. 1 to 12 when the profile has twelve periods
            // that year; period moves forward by one after each model is added.
            for (var i = 1; i <= periodsCount; i++)
            {
                viewModels.Add(i, await _factory.Create(_wdManager, profile, period));
                period = profile.GetNextPeriod(period, 1);
            }
            return viewModels;
        }
    }
}
