/*
 * Four dashboard totals: money as a decimal, hours and overtime as longs, and vacation as an int.
 */
namespace WorkingTimerApp.Core.ViewModels
{
    public class DashboardViewModel
    {
        public decimal Money { get; set; }
        public long Hours { get; set; }
        public int Vacation { get; set; }
        public long Overtime { get; set; }
    }
}
