/*
 * Builds the PeriodModel for one month of a profile. Create loads the month's work data and
 * summary through the injected WorkDayManager. It then asks the WorkDayManager passed as its
 * argument for the hour fund and the working-day count. It reads overtime moved into this month
 * and into the next from PeriodInfoManager, copies the summary totals and derives a progress
 * percentage. All queries are awaited one after another.
 */
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedObjects.Models;
using WTLogic = WorkingTimer.SharedLogic.Logic;

namespace WorkingTimer.SharedLogic.Factories
{
    public class MonthModelFactory
    {
        private readonly WTLogic.WorkDayManager _wdManager;
        private readonly WTLogic.FinancesManager _finManager;
        private readonly PeriodInfoManager _periodInfoManager;
        private readonly IAnalytics _analytics;

        public MonthModelFactory(
            WTLogic.WorkDayManager wdManager,
            WTLogic.FinancesManager finManager,
            PeriodInfoManager periodInfoManager,
            IAnalytics analytics)
        {
            _wdManager = wdManager;
            _finManager = finManager;
            _periodInfoManager = periodInfoManager;
            _analytics = analytics;
        }

        public async Task<PeriodModel> Create(
            WTLogic.WorkDayManager wdManager,
            Profile profile,
            DateTime periodDate)
        {
            // Only the summary part of the loaded month data is used here.
            var workData = await _wdManager.LoadMonthData(
                profile, 
                periodDate, 
                _finManager,
                _periodInfoManager);

            WorkMonthSummary summary = workData.summary;

            // fund becomes WorkingHours and fundWithUpdates becomes WorkingHoursWithUpdates; the
            // progress below uses only the plain fund.
            var fundData = await wdManager.GetMonthFund(profile, periodDate);
            var fund = fundData.fund;
            var fundWithUpdates = fundData.fundWithUpdates;

            PeriodModel model = new PeriodModel()
            {
                ProfileId = profile.Id,
                Year = periodDate.Year,
                Month = periodDate.Month,
                WorkingDays = await wdManager.GetWorkingDays(profile, periodDate),
                WorkingHours = fund,
                WorkingHoursWithUpdates = fundWithUpdates
            };

            long transferredOTFrom = await _periodInfoManager.GetTransfarredOvertime(
                profile, 
                periodDate.Year, 
                periodDate.Month);

            // Overtime stored against the following month fills TransferredOvertimeTo; a December
            // date rolls over to January of the next year.
            DateTimeOffset plusOne = periodDate.AddMonths(+1);
            long transferredOTTo = await _periodInfoManager.GetTransfarredOvertime(
                profile,
                plusOne.Year,
                plusOne.Month);

            model.WorkedHours = summary.Hours;
            model.Overtime = summary.Overtime;
            model.TransferredOvertimeTo = transferredOTTo;
            model.TransferredOvertimeFrom = transferredOTFrom;
            // The summary's decimal money is narrowed to double for the model.
            model.Money = (double)summary.Money;
            model.Vacation = summary.Vacation;

            // progress to 100% (if fund = 0 then progress is 100%)
            int progress = model.WorkingHours == 0 ? 100 :
                (int)Math.Truncate(model.WorkedHours / (decimal)(model.WorkingHours * 60) * 100);
            // max progress is 100 (from WorkedHours could be larger than WorkingHours)
            if (progress > 100)
            {
                progress = 100;
            }
            else if (progress < 0)
            {
                // Only reachable when WorkedHours or WorkingHours is negative.
                progress = 0;
            }
            // Example: WorkedHours 4800 with WorkingHours 160 gives 4800 / 9600 * 100 = 50; a
            // ratio of 49.9 truncates to 49, and 12000 against the same fund gives 125, capped to
            // 100.
            model.Progress = progress;

            return model;
        }
    }
}
