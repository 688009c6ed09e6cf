/*
 * Handles a MonthInfoModified event by resolving the event's ProfileGuid to the local profile,
 * then writing a MonthInfo with that profile's Id, the year, the month and the transferred
 * overtime through the handler's DbConnection.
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
    /// Stores the transferred overtime for one month of a profile.
    /// </summary>
    public class MonthInfoModifiedHandler : BaseWTEventHandler<MonthInfoModified>
    {
        private readonly IPeriodInfoStore _store;
        private readonly IProfileStore _profileStore;

        public override int Version => 1;

        public MonthInfoModifiedHandler(IPeriodInfoStore store, IProfileStore profileStore)
        {
            _store = store;
            _profileStore = profileStore;
        }

        public override async Task<long> Handle(MonthInfoModified @event)
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            // The profile lookup is not given DbConnection, while the Set below is.
            var profile = await _profileStore.GetProfile(@event.ProfileGuid);

            if (profile == null)
            {
                // An unknown profile returns 1 and nothing is written.
                return 1;
            }

            // The row is keyed by the local profile Id rather than the event's guid, so the
            // profile must already exist locally.
            var monthInfo = new MonthInfo(profile.Id, @event.Year, @event.Month, @event.TransferredOvertime);

            await _store.Set(monthInfo, isFromEvent: true, DbConnection);

            return 0;
        }
    }
}
