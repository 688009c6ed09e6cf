/*
 * Holds an employee's work calendar summary: day groups keyed by string, counts of working days
 * and hours, overtime, wage and hourly rate, hours per category such as paid, holiday and
 * training, and hours per record type and per tag.
 */
using LorneVex.WorkingTimer.Core.Models;
using System.Collections.Generic;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Web.Common.ViewModels
{
    public class EmployeeWorkCalendarSummaryViewModel
    {
        public Dictionary<string, WorkDayGroupModel> WorkDays { get; set; }
        public int WorkingDays { get; set; }
        public int WorkingHours { get; set; }
        public int WorkedHours { get; set; }
        public int Overtime { get; set; }
        public decimal Wage { get; set; }
        public decimal MoneyPerHour { get; set; }
        public int PaidHours { get; set; }
        public int HolidayHours { get; set; }
        public int HomeofficeHours { get; set; }
        public int CompensatoryHours { get; set; }
        public int TrainingHours { get; set; }
        public int TechnicalDayHours { get; set; }
        public Dictionary<WorkRecordType, int> HoursPerType { get; set; }
        public Dictionary<string, int> HoursPerTag { get; set; }
    }
}
