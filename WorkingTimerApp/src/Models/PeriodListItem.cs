/*
 * Wraps one period's figures in a Java object so an Android list adapter can hold it. The
 * constructor copies the figures once from the model, and only Name stays settable.
 */
using Java.Lang;
using WorkingTimer.SharedLogic.LogicModels;

namespace WorkingTimer.App.Models
{
    /// <summary>
    /// One period's row of the year statistics; the name is set by the screen.
    /// </summary>
    public class PeriodListItem : Object
    {
        /// <summary>
        /// Takes a snapshot: later changes to the model do not reach the item.
        /// </summary>
        public PeriodListItem(PeriodModel model)
        {
            Money = model.Money;
            WorkedHours = model.WorkedHours;
            WorkingHours = model.WorkingHours;
            WorkingHoursWithUpdates = model.WorkingHoursWithUpdates;
            Overtime = model.Overtime;
            TransferredOvertimeTo = model.TransferredOvertimeTo;
            TransferredOvertimeFrom = model.TransferredOvertimeFrom;
            Vacation = model.Vacation;
            WorkingDays = model.WorkingDays;
            Progress = model.Progress;
        }

        /// <summary>
        /// Left null by the constructor until the screen fills it in.
        /// </summary>
        public string Name { get; set; }
        public double Money { get; }
        public long WorkedHours { get; }
        public long WorkingHours { get; }
        public long WorkingHoursWithUpdates { get; }
        public long Overtime { get; }
        public long TransferredOvertimeTo { get; }
        public long TransferredOvertimeFrom { get; }
        public int Vacation { get; }
        public int WorkingDays { get; }
        public int Progress { get; }
    }
}
