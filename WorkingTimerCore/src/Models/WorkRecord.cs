/*
 * One day's work entry for a profile: in, out and break times, flags for the kind of day such as
 * vacation or illness, pay data and an optional project, with tags and custom fields linked
 * through join entities.
 */
using System;
using System.Collections.Generic;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Models
{
    public class WorkRecord : BaseModel
    {
        public WorkRecord() { }

        /// <summary>
        /// Sets only the date parts and ProfileGuid; the int ProfileId and the base ids keep their
        /// defaults.
        /// </summary>
        public WorkRecord(int year, int month, int day, Guid profileId)
        {
            Year = year;
            Month = month;
            Day = day;
            ProfileGuid = profileId;
        }

        /// <summary>
        /// A record carries both an int ProfileId and a ProfileGuid, and the second constructor
        /// fills only the Guid.
        /// </summary>
        public int ProfileId { get; set; }
        public Guid ProfileGuid { get; set; }
        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        [Obsolete("Dont use")]
        public int Hours { get; set; }
        public int InTime { get; set; }
        public int OutTime { get; set; }
        public int BrkTime { get; set; }
        public bool IsVacation { get; set; }
        public bool IsHoliday { get; set; }
        public bool IsIllness { get; set; }
        public decimal CashPerHour { get; set; }
        public bool UseShifts { get; set; }
        public Guid WorkDayGuid { get; set; }
        public Guid? RelatedWorkDayGuid { get; set; }
        /// <summary>
        /// Unlike the other flags, IsDayPaid and UseFinances start as true.
        /// </summary>
        public bool IsDayPaid { get; set; } = true;
        public bool UseFinances { get; set; } = true;
        public string Note { get; set; }
        public bool IsHomeoffice { get; set; }
        public bool IsSickDay { get; set; }
        public bool IsCompensatoryTimeOff { get; set; }
        public bool IsUnpaidVacation { get; set; }
        public bool IsTraining { get; set; }
        public bool IsHolidayForce { get; set; }
        public bool IsDoctorVisit { get; set; }
        public bool IsTechnicalDay { get; set; }
        public decimal Money { get; set; }
        public int WorkHours { get; set; }

        public WorkRecordType RecordType { get; set; }

        public Guid? ProjectId { get; set; }


        public virtual ICollection<WorkRecordToTag> ToTags { get; set; }
        public virtual ICollection<WorkRecordCustomField> ToCustomFields { get; set; }
    }
}
