/*
 * Set of flags describing which kind of day a record is, together with its year and whether the
 * profile is flexible.
 */
namespace WorkingTimer.App.Models
{
    public class RecordTypeInfoModel
    {
        public int Year { get; set; }
        public bool IsProfileFlexible { get; set; }
        public bool IsHolidayNative { get; set; }
        public bool IsVacation { get; set; }
        public bool IsHoliday { get; set; }
        public bool IsIllness { get; set; }
        public bool IsHomeoffice { get; set; }
        public bool IsSickDay { get; set; }
        public bool IsCompensatoryTimeOff { get; set; }
        public bool IsUnpaidVacation { get; set; }
        public bool IsTraining { get; set; }
        /// <summary>
        /// The only flag that defaults to true, so an untouched model counts as a paid day.
        /// </summary>
        public bool IsDayPaid { get; set; } = true;
        public bool IsDoctorVisit { get; set; }
        
        public bool IsTechnicalDay { get; set; }
    }
}
