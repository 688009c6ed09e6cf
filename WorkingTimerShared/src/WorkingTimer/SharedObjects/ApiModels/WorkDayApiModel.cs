/*
 * Turns a stored WorkDay into a flat transfer shape. Times and flags are copied field by field.
 * Hours and Overtime are worked out once, at construction, from the day and the given profile, so
 * later changes to the profile do not reach this object.
 */
using WorkingTimer.Core.Enums;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.ApiModels
{
    public class WorkDayApiModel
    {
        public long Id { get; set; }
        public long RelatedWdId { get; set; }
        public long InTime { get; set; }
        public long OutTime { get; set; }
        public long BreakTime { get; set; }
        public long Hours { get; set; }
        public long Overtime { get; set; }
        public bool IsHoliday { get; set; }
        public bool IsIllness { get; set; }
        public bool IsSickDay { get; set; }
        public bool IsHomeOffice { get; set; }
        public bool IsCompensatoryTimeOff { get; set; }
        public bool IsUnpaidVacation { get; set; }
        public bool IsTraining { get; set; }
        public bool IsDoctorVisit { get; set; }
        public bool IsTechnicalDay { get; set; }
        public WorkRecordType RecordType { get; set; }
        public string? Note { get; set; }

        public WorkDayApiModel(WorkDay day, Profile profile)
        {
            Id = day.Id;
            RelatedWdId = day.RelatedWdId;
            InTime = day.InTime;
            OutTime = day.OutTime;
            // The source field is named BrkTime; the transfer name is BreakTime.
            BreakTime = day.BrkTime;
            Hours = day.GetHours();
            // GetOverTime returns 0 in three cases: the profile's Worktime is 0, the day is a
            // weekend, or the day has a shortfall but is still in the future. Otherwise it returns
            // Hours minus Worktime, which can be negative.
            Overtime = day.GetOverTime(profile);
            // IsHoliday is filled from the day's IsVacation flag, not from any public-holiday
            // flag.
            IsHoliday = day.IsVacation;
            IsIllness = day.IsIllness;
            // WorkDayGroupApiModel replaces this note on the first day of a group.
            Note = day.Note;
            IsSickDay = day.IsSickDay;
            IsHomeOffice = day.IsHomeoffice;
            IsCompensatoryTimeOff = day.IsCompensatoryTimeOff;
            IsUnpaidVacation = day.IsUnpaidVacation;
            IsTraining = day.IsTraining;
            IsDoctorVisit = day.IsDoctorVisit;
            IsTechnicalDay = day.IsTechnicalDay;
            RecordType = day.RecordType;
        }
    }
}
