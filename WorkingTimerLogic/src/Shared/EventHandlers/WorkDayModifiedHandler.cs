/*
 * Applies a WorkDayModified event as an upsert: it loads the record by its guid, or builds a new
 * one if there is none, then overwrites its fields from the event. It also maintains a link to a
 * related work day. A link the event drops leads to the earlier related record being deleted, and
 * a link the event names is set on both sides. The store writes use the base handler's
 * DbConnection, and the observable is notified with both records. The result is 1 for a null
 * event, a missing profile or a failed save, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class WorkDayModifiedHandler : BaseWTEventHandler<WorkDayModified>
    {
        private readonly IWorkDaysStore _workDayStore;
        private readonly IProfileStore _profileStore;
        private readonly WorkDaysSyncObservable _workDayObs;

        public override int Version => 2;

        public WorkDayModifiedHandler(IWorkDaysStore workDayStore, IProfileStore profileStore, WorkDaysSyncObservable workDayObs)
        {
            _workDayStore = workDayStore;
            _profileStore = profileStore;
            _workDayObs = workDayObs;
        }

        public override async Task<long> Handle(WorkDayModified @event)
        {
            if (@event == null)
                return 1L;
            var profile = await _profileStore.GetProfile(@event.ProfileGuid);
            if (profile == null)
                return 1L;
            WorkDay relatedWd = null;
            // An empty guid counts the same as no guid, so relatedWd stays null in both cases.
            if (@event.RelatedWorkDayGuid != null && @event.RelatedWorkDayGuid != Guid.Empty)
                relatedWd = await _workDayStore.Get(@event.RelatedWorkDayGuid.Value);

            var workDay = await _workDayStore.Get(@event.WorkDayGuid);
            // Day, month and year are set only on a newly built record; an existing record keeps
            // its date. Month is shifted here too, so event month 0 is stored as 1.
            if (workDay == null)
            {
                workDay = new WorkDay
                {
                    Day = @event.Day,
                    WorkDayGuid = @event.WorkDayGuid.ToString(),
                    ProfileId = profile.Id,
                    Month = @event.Month + 1,
                    Year = @event.Year,
                };
            }

            // Clearing the link deletes whichever record the stored guid pointed to. Guid.Parse
            // throws if that text is not a valid guid.
            if (@event.RelatedWorkDayGuid == null || @event.RelatedWorkDayGuid == Guid.Empty)
            {
                if (!string.IsNullOrEmpty(workDay.RelatedWorkDayGuid) && workDay.RelatedWorkDayGuid != Guid.Empty.ToString())
                {
                    var related = await _workDayStore.Get(Guid.Parse(workDay.RelatedWorkDayGuid));
                    if (related != null)
                        await _workDayStore.DeleteWorkDay(related.Id, true, DbConnection);
                }
            }

            workDay.BrkTime = @event.BrkTime;
            workDay.CashPerHour = @event.CashPerHour;
            workDay.Hours = @event.Hours;
            workDay.InTime = @event.InTime;
            workDay.IsDayPaid = @event.IsDayPaid;
            workDay.IsVacation = @event.IsHoliday;
            workDay.IsHoliday = @event.IsHolidayPublic;
            workDay.IsHolidayForce = @event.IsHolidayForce;
            workDay.IsIllness = @event.IsIllness;
            workDay.OutTime = @event.OutTime;
            // With no related record the link becomes id 0 and the empty-guid string, not -1 as on
            // creation.
            workDay.RelatedWdId = relatedWd?.Id ?? 0;
            workDay.RelatedWorkDayGuid = !string.IsNullOrEmpty(relatedWd?.WorkDayGuid) ? relatedWd.WorkDayGuid : Guid.Empty.ToString();
            workDay.UseFinances = @event.UseFinances;
            workDay.UseShifts = @event.UseShifts;
            workDay.IsHomeoffice = @event.IsHomeoffice;
            workDay.IsSickDay = @event.IsSickDay;
            workDay.IsCompensatoryTimeOff = @event.IsCompensatoryTimeOff;
            workDay.IsUnpaidVacation = @event.IsUnpaidVacation;
            workDay.IsTraining = @event.IsTraining;
            workDay.IsDoctorVisit = @event.IsDoctorVisit;
            workDay.IsTechnicalDay = @event.IsTechnicalDay;
            workDay.RecordType = @event.RecordType;
            workDay.ProjectId = !@event.ProjectId.HasValue ? null : @event.ProjectId.ToString();
            // A null result returns 1, but any deletion above has already happened by then.
            workDay = await _workDayStore.SetWorkDay(workDay, false, true, DbConnection);
            if (workDay == null)
                return 1L;
            // Back-links the related record to this one; unlike the create path, its ProfileId is
            // left as it is.
            if (relatedWd != null)
            {
                relatedWd.RelatedWorkDayGuid = workDay.WorkDayGuid;
                relatedWd.RelatedWdId = workDay.Id;
                await _workDayStore.SetWorkDay(relatedWd, false, true, DbConnection);
            }

            if (_workDayObs != null)
                await _workDayObs.Notify(new List<WorkDay> { workDay, relatedWd }, true);

            return 0L;
        }
    }
}
