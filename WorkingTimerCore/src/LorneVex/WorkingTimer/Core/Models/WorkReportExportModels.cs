/*
 * Models for report export: each WorkDayGroupModel sums one date's work-day entries together with
 * its day-type flags, and each WorkDayModel describes one work record.
 */
using System.Collections.Generic;
using LorneVex.WorkingTimer.Core.Enums;
using WorkingTimer.Core.Enums;

namespace LorneVex.WorkingTimer.Core.Models
{
    /// <summary>
    /// Used in WorkReportModel to model each export group
    /// </summary>
    public class WorkDayGroupModel
    {
        /// <summary>
        /// The individual records that make up this group.
        /// </summary>
        public IEnumerable<WorkDayModel> WorkDays { get; set; }
        public bool IsHoliday { get; set; }
        public bool IsIllness { get; set; }

        public bool IsSickDay { get; set; }

        public bool IsUnpaidVacation { get; set; }

        public bool IsPublicHoliday { get; set; }

        public int Hours { get; set; }

        public int Overtime { get; set; }

        public bool IsDaycare { get; set; }

        /// <summary>
        /// A HashSet, so each record type appears at most once however many work days share it.
        /// </summary>
        public HashSet<WorkRecordType> Types { get; set; }

        public bool IsHomeoffice { get; set; }

        public bool IsCompensatoryTimeOff { get; set; }

        /// <summary>
        /// Defaults to true, so a group counts as paid unless this is cleared.
        /// </summary>
        public bool IsPaid { get; set; } = true;

        public bool IsTraining { get; set; }

        public bool IsHolidayForce { get; set; }

        public bool IsDoctorVisit { get; set; }

        public bool IsTechnicalDay { get; set; }

        public decimal Wage { get; set; }

        public int WorkHours { get; set; }

        public int Break { get; set; }

        public string[] Tags { get; set; }
    }

    /// <summary>
    /// Used in WorkReportModel to fill each work-day into the Report
    /// </summary>
    public class WorkDayModel
    {
        public int Id { get; set; }

        /// <summary>
        /// Defaults to an empty string, so a new instance never has a null note.
        /// </summary>
        public string Note { get; set; } = string.Empty;

        public int BreakTime { get; set; }

        public int Hours { get; set; }

        public int Overtime { get; set; }

        public int InTime { get; set; }

        public int OutTime { get; set; }

        /// <summary>
        /// Holds an integer id of the related work day.
        /// </summary>
        public int RelatedWdId { get; set; }

        public bool IsHoliday { get; set; }

        public bool IsIllness { get; set; }

        public bool IsSickDay { get; set; }

        public bool IsUnpaidVacation { get; set; }

        public WorkRecordType RecordType { get; set; }

        public bool IsHomeoffice { get; set; }

        public bool IsCompensatoryTimeOff { get; set; }

        public bool IsTraining { get; set; }

        public bool IsHolidayForce { get; set; }

        public bool IsTechnicalDay { get; set; }

        /// <summary>
        ///     Holds array of tags that were tagged on workday
        /// </summary>
        public string[] Tags { get; set; }
    }
}
