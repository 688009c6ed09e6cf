/*
 * Works out what a profile earns from its recorded work days, using per-profile finance models
 * read from and saved to the finance model store. GetFinanceModel builds the rates to use,
 * GetCashPerHourByWorkDay picks one rate for a single day, and CalculateMoneyForRecords turns each
 * paid day into an amount, splitting hours into regular and overtime when those two rates differ.
 * CalculateMoney sums those amounts. Store failures while loading a model are sent to analytics
 * rather than thrown.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using LorneVex.Core.Mobile.Interfaces;

namespace WorkingTimer.SharedLogic.Logic
{
    public class FinancesManager
    {
        readonly IFinanceModelsStore _store;
        readonly IAnalytics _analytics;

        public FinancesManager(IFinanceModelsStore store, IAnalytics analytics)
        {
            _analytics = analytics;
            _store = store;
        }

        /// <summary>
        /// Starts with a model whose Regular, OverTime and Holiday rates all equal the profile's
        /// CashPerHour, so a usable model comes back even when nothing is stored or the store
        /// throws; other rates stay at their default.
        /// </summary>
        public async Task<FinanceModel> GetFinanceModel(Profile profile)
        {
            var model = new FinanceModel
            {
                Regular = (decimal)profile.CashPerHour,
                OverTime = (decimal)profile.CashPerHour,
                Holiday = (decimal)profile.CashPerHour
            };            

            try
            {
                // When the store holds several models for the profile, only the first one is used,
                // and it replaces the fallback entirely.
                var temp = (await _store.GetModelsByProfile(profile.Id)).FirstOrDefault();

                if (temp != null)
                {
                    model = temp;
                }
            }
            catch
            {
                _analytics.TrackException(new Exception($"Calculate money - unable to obtain finance model."));
            }

            return model;
        }

        /// <summary>
        /// Falls back to Regular when the holiday rate is zero or the model is null; with a null
        /// model the result is zero.
        /// </summary>
        public decimal GetCashPerHourInHoliday(Profile profile, FinanceModel finModel)
        {
            var result = finModel?.Holiday ?? decimal.Zero;

            if (result == decimal.Zero)
            {
                result = finModel?.Regular ?? decimal.Zero;
            }

            return result;
        }

        /// <summary>
        /// Loads the model through GetFinanceModel on every call, so each lookup reads the store
        /// again.
        /// </summary>
        public async Task<decimal> GetCashPerHourByWorkDay(Profile profile, WorkDay wd)
        {
            var finModel = await GetFinanceModel(profile);

            return GetCashPerHourByWorkDay(profile, wd, finModel);
        }

        /// <summary>
        /// Precedence is holiday, then Saturday, then Sunday, then afternoon shift, then night
        /// shift; shift rates apply only when UseShifts is set.
        /// </summary>
        public decimal GetCashPerHourByWorkDay(Profile profile, WorkDay wd, FinanceModel finModel)
        {
            try
            {
                // With no model the profile's own rate is used, and zero if the profile is null
                // too.
                if (finModel == null)
                    return (decimal)(profile?.CashPerHour ?? 0);

                decimal cashPH = finModel.Regular;

                if (wd.IsHoliday)
                {
                    cashPH = finModel.Holiday;
                }
                else if (wd.IsSaturday())
                {
                    cashPH = finModel.Saturday;
                }
                else if (wd.IsSunday())
                {
                    cashPH = finModel.Sunday;
                }
                else if (wd.IsAfternoonShift() && finModel.UseShifts)
                {
                    cashPH = finModel.ShiftAfternoon;
                }
                else if (wd.IsNightShift() && finModel.UseShifts)
                {
                    cashPH = finModel.ShiftNight;
                }

                // A zero special rate means it was not set, so Regular is used; for example a
                // Saturday with Saturday = 0 and Regular = 15 yields 15.
                return cashPH == decimal.Zero ? finModel.Regular : cashPH;
            }
            catch (Exception ex)
            {
                // Any exception, such as a null work day, is tracked and the method returns zero.
                _analytics.TrackException(ex);
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Loads the model only when the caller did not pass one; the total is the sum of the
        /// per-day amounts.
        /// </summary>
        public async Task<decimal> CalculateMoney(Profile profile, WorkDayGroup group, FinanceModel finModel = null)
        {
            if (finModel == null)
            {
                finModel = await GetFinanceModel(profile);
            }

            var moneyPerDay = await CalculateMoneyForRecords(profile, group, finModel);

            return moneyPerDay.Sum(d => d.Value);
        }

        public async Task<Dictionary<WorkDay, decimal>> CalculateMoneyForRecords(Profile profile, WorkDayGroup group, FinanceModel finModel)
        {
            var result = new Dictionary<WorkDay, decimal>();

            // Keeps paid days that are not absences, ordered by InTime, because the overtime split
            // below fills regular hours in that order.
            var workDays = group.GetWorkDays().Where(wd => wd.IsDayPaid && wd.RecordType != Core.Enums.WorkRecordType.Absence).OrderBy(x => x.InTime).ToArray();

            if (workDays.Length == 0) return result;

            // When the overtime rate equals the regular rate, the regular/overtime split cannot
            // change the result, so each day is priced on its own.
            if (finModel.Regular == finModel.OverTime)
            {
                foreach (var day in workDays)
                {
                    var hrs = day.GetHours();

                    //Manual paid day entries are calucated as net office hours
                    if (hrs == 0 && day.RecordType == Core.Enums.WorkRecordType.PaidDay)
                        hrs = profile.Worktime;

                    // A non-zero Money on the day overrides any rate; otherwise hours times rate
                    // is divided by 60, so 480 with rate 20 gives 160. A day's own CashPerHour
                    // wins over the model lookup.
                    decimal money = day.Money != 0 ? day.Money : hrs * (day.CashPerHour == 0 ? await GetCashPerHourByWorkDay(profile, day) : (decimal)day.CashPerHour) / 60;
                    // Each WorkDay can be added only once; the same day appearing twice in the
                    // group would make Add throw.
                    result.Add(day, money);
                }
            }
            else
            {
                var hours = group.TotalHours;
                var overTime = group.GetOverTime();
                // Regular capacity is the group's total minus its overtime; days consume it in
                // order until it runs out.
                var regularHours = hours - overTime;

                long calculatedHours = 0;
                foreach (var day in workDays)
                {
                    // if there is custom money - just count it
                    var dayHrs = day.GetHours();

                    //Manual paid day entries are calucated as net office hours
                    if (dayHrs == 0 && day.RecordType == Core.Enums.WorkRecordType.PaidDay)
                        dayHrs = profile.Worktime;

                    if (day.Money != 0)
                    {
                        result.Add(day, day.Money);
                    }
                    else if (calculatedHours + dayHrs <= regularHours)
                    {
                        result.Add(day, dayHrs * (day.CashPerHour == 0 ? await GetCashPerHourByWorkDay(profile, day) : (decimal)day.CashPerHour) / 60);
                    }
                    else
                    {
                        // The part of this day past the regular capacity is paid at OverTime: with
                        // capacity 480, 400 already counted and a 120 day, 40 is overtime and 80
                        // is paid at the day rate.
                        var toCalculateHours = calculatedHours + dayHrs - regularHours;
                        // Once earlier days have already used up the capacity, the excess would
                        // exceed the day itself, so the whole day becomes overtime.
                        if (toCalculateHours > dayHrs)
                            toCalculateHours = dayHrs;
                        var moneyA = toCalculateHours * finModel.OverTime / 60;
                        moneyA += (dayHrs - toCalculateHours) * (day.CashPerHour == 0 ? await GetCashPerHourByWorkDay(profile, day) : (decimal)day.CashPerHour) / 60;
                        result.Add(day, moneyA);
                    }

                    calculatedHours += dayHrs;
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike GetFinanceModel, this returns null when nothing is stored and does not catch
        /// store errors.
        /// </summary>
        public async Task<FinanceModel> GetModelByProfile(long profileId)
        {
            var models = await _store.GetModelsByProfile(profileId);

            if (models.Count == 0)
                return null;

            return models[0];
        }

        public Task<long> SaveModel(FinanceModel model)
        {
            return _store.SetFinanceModel(model);
        }
    }
}
