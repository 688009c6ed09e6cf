/*
 * Applies a change to the work hours of one calendar day for a profile. The profile is looked up
 * by ProfileGuid to get its local Id. A missing WorkHours value deletes that day's stored entry;
 * any other value is written as a new DayInfo that is saved as coming from an event.
 */
using System;
using System.Threading.Tasks;
using WorkingTimer.Core.Events.PeriodInfo;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class DayInfoModifiedHandler : BaseWTEventHandler<DayInfoModified>
    {
        private readonly IPeriodInfoStore _store;
        private readonly IProfileStore _profileStore;

        public override int Version => 1;

        public DayInfoModifiedHandler(IPeriodInfoStore store, IProfileStore profileStore)
        {
            _store = store;
            _profileStore = profileStore;
        }

        public override async Task<long> Handle(DayInfoModified @event)
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            var profile = await _profileStore.GetProfile(@event.ProfileGuid);

            if (profile == null)
            {
                // No local profile matches, so nothing is stored and 1 is returned instead of 0.
                return 1;
            }

            if (@event.WorkHours == null)
            {
                var day = await _store.GetDay(profile.Id, @event.Year, @event.Month, @event.Day);

                // A day with nothing stored is left alone, so clearing an already empty day does
                // nothing.
                if (day != null)
                {
                    await _store.Delete(day);
                }
            }
            else
            {
                var workHours = new DayInfo(profile.Id, @event.Year, @event.Month, @event.Day, @event.WorkHours.Value);

                await _store.Set(workHours, isFromEvent: true, DbConnection);
            }

            return 0;
        }
    }
}
