/*
 * Work-day event carrying the full new state of an existing work record, with the same fields as
 * WorkDayCreated, and reporting schema version 2.
 */
using System;
using MassTransit;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class WorkDayModified : WorkDayEvent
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
        /// Unlike in WorkDayCreated, UseShifts and UseFinances carry no Obsolete attribute here, so
        /// using them raises no warning.
        /// </summary>
        public bool UseShifts { get; set; }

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
        
        public WorkDayModified(Guid id, Guid workDayGuid, Guid profileGuid, long accountId) : base(id, workDayGuid, profileGuid, "WorkDayModified", accountId)
        {
            
        }

        /// <summary>
        /// Generates a fresh event id and keeps the given work-day id, so the change applies to an
        /// existing record.
        /// </summary>
        public WorkDayModified(Guid workDayGuid, Guid profileGuid, long accountId) : this(NewId.NextGuid(), workDayGuid, profileGuid, accountId)
        {
        }

        public WorkDayModified()
        {

        }

        /// <summary>
        /// Overrides the BaseEvent default of 1, matching WorkDayCreated.
        /// </summary>
        public override int Version => 2;
    }
}
