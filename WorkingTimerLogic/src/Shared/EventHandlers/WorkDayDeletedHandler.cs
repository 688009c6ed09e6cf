/*
 * Deletes the work day whose guid the event carries, then sends the removed record to the sync
 * observable; an unknown guid leaves everything untouched, and the result is always 0.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class WorkDayDeletedHandler : BaseWTEventHandler<WorkDayDeleted>
    {
        private readonly IWorkDaysStore _workDayStore;
        private readonly WorkDaysSyncObservable _workDayObs;

        public override int Version => 1;

        public WorkDayDeletedHandler(IWorkDaysStore workDayStore, WorkDaysSyncObservable workDayObs)
        {
            _workDayStore = workDayStore;
            _workDayObs = workDayObs;
        }

        public override async Task<long> Handle(WorkDayDeleted @event)
        {
            var workDay = await _workDayStore.Get(@event.WorkDayGuid);
            if (workDay != null)
            {
                // The delete runs before the notify, so observers get a record that is no longer
                // in the store.
                await _workDayStore.DeleteWorkDay(workDay.Id, true, DbConnection);
                await _workDayObs.Notify(new List<WorkingTimer.SharedObjects.Models.WorkDay> { workDay }, true);
            }
            return 0L;
        }
    }
}
