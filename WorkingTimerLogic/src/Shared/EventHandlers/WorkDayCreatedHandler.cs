/*
 * Turns a WorkDayCreated event into a stored WorkDay and keeps it linked with a related work day,
 * if the event names one. Handle looks up the profile, loads the related record, maps the event
 * fields onto a new WorkDay and saves it through the store on the base handler's DbConnection. It
 * then either deletes the related record or points it back at the new one. Last, it passes both
 * records to the sync observable. The result is 1 when the profile is missing or the save returns
 * null, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class WorkDayCreatedHandler : BaseWTEventHandler<WorkDayCreated>
    {
        private readonly IWorkDaysStore _workDayStore;
        private readonly IProfileStore _profileStore;
        private readonly WorkDaysSyncObservable _workDayObs;

        public override int Version => 2;

        public WorkDayCreatedHandler(IWorkDaysStore workDayStore, IProfileStore profileStore, WorkDaysSyncObservable workDayObs)
        {
            _workDayStore = workDayStore;
            _profileStore = profileStore;
            _workDayObs = workDayObs;
        }

        public override async Task<long> Handle(WorkDayCreated @event)
        {
            var profile = await _profileStore.GetProfile(@event.ProfileGuid);
            if (profile == null)
                return 1L;
            // When both times are negative, the event counts as handled (0) but nothing is written
            // and no notification is sent.
            if (@event.InTime < 0 && @event.OutTime < 0)
                return 0L;
            WorkDay relatedWd = null;
            // If there is no related guid, relatedWd stays null and the new record's RelatedWdId
            // becomes -1.
            if (@event.RelatedWorkDayGuid != null)
                relatedWd = await _workDayStore.Get(@event.RelatedWorkDayGuid.Value);
            // The event flags cross over here: the event's IsHoliday fills IsVacation, and
            // IsHolidayPublic fills IsHoliday.
            var wd = new WorkDay
            {
                BrkTime = @event.BrkTime,
                CashPerHour = @event.CashPerHour,
                Day = @event.Day,
                Hours = @event.Hours,
                InTime = @event.InTime,
                IsDayPaid = @event.IsDayPaid,
                IsVacation = @event.IsHoliday,
                IsHoliday = @event.IsHolidayPublic,
                IsIllness = @event.IsIllness,
                Month = @event.Month + 1, // IMPORTANT! A common problem is that the list starts with 0 and Calendar starts with 1 -> we need to fix it here
                OutTime = @event.OutTime,
                ProfileId = profile.Id,
                RelatedWdId = relatedWd?.Id ?? -1,
                UseFinances = @event.UseFinances,
                UseShifts = @event.UseShifts,
                Year = @event.Year,
                RelatedWorkDayGuid = @event.RelatedWorkDayGuid.HasValue ? @event.RelatedWorkDayGuid.ToString() : null,
                WorkDayGuid = @event.WorkDayGuid.ToString(),
                IsHomeoffice = @event.IsHomeoffice,
                IsSickDay = @event.IsSickDay,
                IsCompensatoryTimeOff = @event.IsCompensatoryTimeOff,
                IsUnpaidVacation = @event.IsUnpaidVacation,
                IsTraining = @event.IsTraining,
                IsDoctorVisit = @event.IsDoctorVisit,
                IsTechnicalDay = @event.IsTechnicalDay,
                Money = @event.Money,
                RecordType = @event.RecordType,
                ProjectId = @event.ProjectId.HasValue ? @event.ProjectId.ToString() : null
            };
            // Null-safe: with no related record, null is compared with a string and the result is
            // false. The flag is true only when the related record has the empty-guid string as
            // its own link and the new record has InTime or OutTime below zero.
            var deleteRelatedRecord = relatedWd?.RelatedWorkDayGuid == Guid.Empty.ToString() && (wd.InTime < 0 || wd.OutTime < 0);
            if (deleteRelatedRecord)
            {
                wd.RelatedWdId = 0;
                wd.RelatedWorkDayGuid = (@event.RelatedWorkDayGuid ?? Guid.Empty).ToString();
            }
            // The returned record is used from here on, so wd.Id below is the stored id; a null
            // return ends with 1 before the related record is touched.
            wd = await _workDayStore.SetWorkDay(wd, false, true, DbConnection);
            if (wd == null)
                return 1L;
            if (relatedWd != null)
            {
                if (deleteRelatedRecord)
                    await _workDayStore.DeleteWorkDay(relatedWd.Id, true, DbConnection);
                else
                {
                    // Links the pair both ways and moves the related record to the event's
                    // profile.
                    relatedWd.RelatedWorkDayGuid = wd.WorkDayGuid;
                    relatedWd.RelatedWdId = wd.Id;
                    relatedWd.ProfileId = profile.Id;
                    await _workDayStore.SetWorkDay(relatedWd, false, true, DbConnection);
                }
            }

            if (_workDayObs != null)
                await _workDayObs.Notify(new List<WorkDay> { wd, relatedWd }, true);

            return 0L;
        }
    }
}
