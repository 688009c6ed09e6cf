/*
 * Handles a YearInfoModified event by resolving the event's ProfileGuid to the local profile and
 * writing a YearInfo with that profile's Id, the year and the remaining vacation through the
 * handler's DbConnection. It returns 0 on every path that does not throw.
 */
using System;
using System.Threading.Tasks;
using LorneVex.WorkingTimer.Core.Events.PeriodInfo;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    /// <summary>
    /// Stores the remaining vacation for one year of a profile.
    /// </summary>
    public class YearInfoModifiedHandler : BaseWTEventHandler<YearInfoModified>
    {
        private readonly IPeriodInfoStore _store;
        private readonly IProfileStore _profileStore;

        public override int Version => 1;

        public YearInfoModifiedHandler(IPeriodInfoStore store, IProfileStore profileStore)
        {
            _store = store;
            _profileStore = profileStore;
        }

        public override async Task<long> Handle(YearInfoModified @event)
        {
            // Only a null event ends in an exception, while an unknown profile ends quietly below.
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            // The lookup runs without DbConnection, while the write below uses it.
            var profile = await _profileStore.GetProfile(@event.ProfileGuid);

            if (profile == null)
            {
                // An unknown profile returns 0 here, whereas the day and month handlers return 1.
                return 0;
            }

            // The row is keyed by the local profile Id, not the event's guid.
            var yearInfo = new YearInfo(profile.Id, @event.Year, @event.RemainingVacation);

            await _store.Set(yearInfo, isFromEvent: true, DbConnection);

            return 0;
        }
    }
}
