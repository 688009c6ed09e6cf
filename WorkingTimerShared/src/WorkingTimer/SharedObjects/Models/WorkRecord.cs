/*
 * Plain data holder for one day's work entry, with times, break, hours, pay rate and status flags.
 */
namespace WorkingTimer.SharedObjects.Models
{
    public class WorkRecord
    {
        /// <summary>
        /// The ids default to -1 and the date parts to 0. A new record is paid and uses finances,
        /// but not shifts.
        /// </summary>
        public long ID { get; set; } = -1;
        public long ProfileID { get; set; } = -1;
        public long RelatedWdID { get; set; } = -1;
        public int Day { get; set; } = 0;
        public int Month { get; set; } = 0;
        public int Year { get; set; } = 0;
        public long Hours { get; set; } = 0;
        public long InTime { get; set; } = 0;
        public long OutTime { get; set; } = 0;
        public long BrkTime { get; set; } = 0;
        public bool IsHoliday { get; set; } = false;
        public bool IsHolidayPublic { get; set; } = false;
        public bool IsIllness { get; set; } = false;
        public decimal CashPerHour { get; set; } = 0;
        public bool IsDayPaid { get; set; } = true;
        public bool UseShifts { get; set; } = false;
        public bool UseFinances { get; set; } = true;
        public bool IsFuture { get; set; } = false;
    }
}
