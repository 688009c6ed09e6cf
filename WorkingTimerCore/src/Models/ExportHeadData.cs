/*
 * Header figures for one profile's monthly export: worktime, the number of work days, worked and
 * overtime minutes, the profile name and the wage as text.
 */
namespace WorkingTimer.Core.Models
{
    public class ExportHeadData
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Worktime { get; set; }
        public int WorkDaysNumber { get; set; }
        public int WorkedMinutes { get; set; }
        public int OvertimeMinutes { get; set; }
        public string ProfileName { get; set; }
        public string Wage { get; set; }
    }
}
