/*
 * Carries one month's figures for a profile as MonthModelFactory fills them: fund, days, worked
 * time, overtime moves, money, vacation and progress.
 */
using System;

namespace WorkingTimer.SharedLogic.LogicModels
{
    public class PeriodModel
    {
        public long ProfileId { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int WorkingDays { get; set; }
        public long WorkingHours { get; set; }
        public long WorkingHoursWithUpdates { get; set; }
        public int Vacation { get; set; }
        public long Overtime { get; set; }
        public long WorkedHours { get; set; }
        public Double Money { get; set; }
        public long TransferredOvertimeTo { get; set; }
        public long TransferredOvertimeFrom { get; set; }
        /// <summary>
        /// MonthModelFactory clamps this to 0 through 100.
        /// </summary>
        public int Progress { get; set; }
    }
}
