using System;
using MassTransit;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Events.App.WorkDay
{
    /// <summary>
    /// A saved work day template. It reuses the work day event base.
    /// </summary>
    public class WorkDayFavoriteCreated : WorkDayEvent
    {
        public WorkDayFavoriteCreated(Guid id, Guid workDayGuid, Guid profileGuid, long accountId) : base(id, workDayGuid, profileGuid, "WorkDayFavoriteCreated", accountId)
        {

        }

        /// <summary>
        /// Makes a new event id and a new template id on every call.
        /// </summary>
        public WorkDayFavoriteCreated(Guid profileGuid, long accountId) : this(NewId.NextGuid(), NewId.NextGuid(), profileGuid, accountId)
        {
        }

        public WorkDayFavoriteCreated()
        {

        }

        /// <summary>
        /// Stays at 1, independent of the Version of the work day events.
        /// </summary>
        public override int Version => 1;

        //============================= VAR DECLARATION ==========================================

        public long Hours { get; set; }

        public long InTime { get; set; }

        public long OutTime { get; set; }

        public long BrkTime { get; set; }

        /// <summary>
        /// Defaults to true, so an omitted field is read as paid.
        /// </summary>
        public bool IsDayPaid { get; set; } = true;

        //  Refactoring: IsVacation --> IsHoliday!
        public bool IsVacation { get; set; }

        public bool IsHolidayPublic { get; set; }

        public bool IsIllness { get; set; }

        public double CashPerHour { get; set; }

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

        /// <summary>
        ///     Holds array of tags that were tagged on workday
        /// </summary>
        public string[] Tags { get; set; }
    }
}
