/*
 * Holds monthly totals for money, hours, vacation, overtime and holidays, all starting at zero.
 */
namespace WorkingTimer.SharedObjects.Models
{
    public class WorkMonthSummary
    {
        public decimal Money { get; set; } = 0;
        public long Hours { get; set; } = 0;
        public int Vacation { get; set; } = 0;
        public long Overtime { get; set; } = 0;
        public int Holidays { get; set; } = 0;
    }
}
