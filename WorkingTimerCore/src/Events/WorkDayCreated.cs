/*
 * Work-day event recording a new work record: its date, times and break, payment and day-type
 * flags, hourly rate, record type and project; it reports schema version 2.
 */
using System;
using MassTransit;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class WorkDayCreated : WorkDayEvent
    {
        #region Data

        public int Day { get; set; }

        public int Month { get; set; }

        public int Year { get; set; }

        public long Hours { get; set; }

        public long InTime { get; set; }

        public long OutTime { get; set; }

        public long BrkTime { get; set; }

        public bool IsDayPaid { get; set; } = true;

        //  Refactoring: IsVacation --> IsHoliday!
        public bool IsHoliday { get; set; }

        public bool IsHolidayPublic { get; set; }

        public bool IsIllness { get; set; }

        public double CashPerHour { get; set; }

        /// <summary>
        /// Marked Obsolete, so any code that reads or writes it gets a compiler warning.
        /// </summary>
        [Obsolete]
        public bool UseShifts { get; set; }

        [Obsolete]
        public bool UseFinances { get; set; } = true;

        /// <summary>
        /// Type of work day (e.g. Homeoffice etc.)
        /// </summary>
        public bool IsHomeoffice { get; set; }

        public bool IsSickDay { get; set; }

        public bool IsCompensatoryTimeOff { get; set; }

        public bool IsUnpaidVacation { get; set; }

        public bool IsTraining { get; set; }

        public bool IsHolidayForce { get; set; }

        public bool IsDoctorVisit { get; set; }

        public bool IsTechnicalDay { get; set; }

        public decimal Money { get; set; }  // THIS IS NOT USED, but kept for potential migration of data

        public WorkRecordType RecordType { get; set; }

        /// <summary>
        /// Project Guid, where this workday is belongs to.
        /// </summary>
        public Guid? ProjectId { get; set; }

        #endregion

        /// <summary>
        /// Hands the event id, work-day id, profile and account to WorkDayEvent with the fixed type
        /// "WorkDayCreated".
        /// </summary>
        public WorkDayCreated(Guid id, Guid workDayGuid, Guid profileGuid, long accountId) : base(id, workDayGuid, profileGuid, "WorkDayCreated", accountId)
        {
            
        }

        /// <summary>
        /// Generates both a new event id and a new work-day id, so each call creates a distinct
        /// work-day identity.
        /// </summary>
        public WorkDayCreated(Guid profileGuid, long accountId) : this(NewId.NextGuid(), NewId.NextGuid(), profileGuid, accountId)
        {
        }

        /// <summary>
        /// Leaves the identity fields at their defaults, and only the property initializers run,
        /// such as IsDayPaid, UseFinances and the BaseEvent Timestamp.
        /// </summary>
        public WorkDayCreated()
        {

        }

        /// <summary>
        /// Overrides the BaseEvent default of 1.
        /// </summary>
        public override int Version => 2;
    }
}
