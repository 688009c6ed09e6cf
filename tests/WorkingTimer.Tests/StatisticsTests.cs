/*
 * Tests of statistics and money calculation on a TestApp outside the server collection.
 * ProfileWithDays stores a profile with an 8-hour worktime and a rate of 10 per hour, reloads it
 * to get its stored id, and makes it the selected profile. It then creates one work record per
 * given day, with times in minutes since midnight. The tests query year statistics and the
 * dashboard through IQueryBus, or load a month through WorkDayManager with finance rates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.App.Models;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Queries;
using WorkingTimerApp.Core.ViewModels;
using Xunit;

namespace WorkingTimer.Tests
{
    public class StatisticsTests : IDisposable
    {
        readonly TestApp _app = new TestApp();

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Overload with no rounding: TimeRound is 0.
        /// </summary>
        async Task<Profile> ProfileWithDays(int year, int month, params (int day, int inTime, int outTime)[] days)
            => await ProfileWithDays(0, year, month, days);

        async Task<Profile> ProfileWithDays(int timeRound, int year, int month, params (int day, int inTime, int outTime)[] days)
        {
            var profile = new Profile { Name = "Office", Worktime = 480, CashPerHour = 10, TimeRound = timeRound, ProfileGuid = Guid.NewGuid() };
            await _app.Get<ProfileManager>().SetProfile(profile);
            // Reloaded so the profile carries the Id assigned when it was saved. Single expects
            // this app to hold no other profile.
            profile = (await _app.Get<ProfileManager>().GetAll()).Single();
            _app.Get<Identity>().Profiles.Add(profile);
            _app.Get<Identity>().SelectProfile(profile.Id);
            foreach (var (day, inTime, outTime) in days)
                await _app.Get<WorkDayManager>().CreateWorkDay(new WorkDay(new DateTime(year, month, day), profile.Id) { InTime = inTime, OutTime = outTime }, profile);
            return profile;
        }

        [Fact]
        public async Task YearStatisticsShowHoursOvertimeMoneyAndProgressPerMonth()
        {
            // Two days in month 3: 8:00 to 17:00 is 540 minutes and 8:00 to 16:00 is 480, 1020 in
            // all.
            await ProfileWithDays(2025, 3, (3, 8 * 60, 17 * 60), (4, 8 * 60, 16 * 60));

            var year = await _app.Get<IQueryBus>().QueryAsync<Dictionary<int, PeriodModel>, YearStatsQuery>(new YearStatsQuery { Year = 2025 });
            var march = new PeriodListItem(year[3]);
            var april = new PeriodListItem(year[4]);

            Assert.Equal(12, year.Count);
            // 21 working days at 8 hours give the 168-hour fund.
            Assert.Equal(21, march.WorkingDays);
            Assert.Equal(168, march.WorkingHours);
            Assert.Equal(17 * 60, march.WorkedHours);
            // Overtime is worked time minus the fund, in minutes: 1020 − 10080 = −9060.
            Assert.Equal(17 * 60 - 168 * 60, march.Overtime);
            // 1020 minutes is 17 hours; at 10 per hour that gives 170.
            Assert.Equal(170, march.Money);
            // Progress is worked time over the fund as a whole percentage: 17/168 ≈ 10.1 gives 10.
            Assert.Equal(10, march.Progress);
            Assert.Equal(0, april.WorkedHours);
            Assert.Equal(0, april.Progress);
        }

        [Fact]
        public async Task ADaysMinutesPastTheWorktimeArePaidAtTheOvertimeRateOnce()
        {
            // Three records on one day: 240 + 360 + 120 = 720 minutes, four hours past the
            // 480-minute worktime.
            var profile = await ProfileWithDays(2025, 3, (3, 8 * 60, 12 * 60), (3, 12 * 60 + 30, 18 * 60 + 30), (3, 19 * 60, 21 * 60));
            var finances = _app.Get<FinancesManager>();
            await finances.SaveModel(new FinanceModel { ProfileId = profile.Id, Regular = 10, OverTime = 15 });

            var (_, summary) = await _app.Get<WorkDayManager>().LoadMonthData(profile, new DateTime(2025, 3, 1), finances, _app.Get<WorkingTimer.SharedLogic.PeriodInfoManager>());

            // Eight hours at 10 and the four past them at 15.
            Assert.Equal(140, summary.Money);
        }

        [Fact]
        public async Task DashboardRoundsTheMonthsHoursDownToTheProfilesRounding()
        {
            var today = DateTime.Today;
            // One record today from 8:00 to 16:07, 487 minutes, with 15-minute rounding.
            await ProfileWithDays(15, today.Year, today.Month, (today.Day, 8 * 60, 16 * 60 + 7));

            var dashboard = await _app.Get<IQueryBus>().QueryAsync<DashboardViewModel, DashboardQuery>(new DashboardQuery());

            // Rounded down to a multiple of 15, 487 minutes becomes 480.
            Assert.Equal(480, dashboard.Hours);
            Assert.Equal(0, dashboard.Overtime % 15);
            // 487 / 60 × 10 ≈ 81.17, so the money is computed from the unrounded minutes.
            Assert.Equal(81.17m, Math.Round(dashboard.Money, 2));
        }
    }
}
