/*
 * Applies a WorkRequestStateChanged event to a stored request. The new state replaces the current
 * one, and an entry with the comment, state and time is appended to the request's history. An
 * unknown request returns -1.
 */
using WorkingTimer.Core.Events.App.Company;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using System;
using System.Threading.Tasks;
using System.Linq;

namespace WorkingTimer.SharedLogic.EventHandlers.Companies
{
    public class WorkRequestStateChangedHandler : BaseWTEventHandler<WorkRequestStateChanged>
    {
        private readonly IRequestStore _store;

        public override int Version => 1;

        public WorkRequestStateChangedHandler(IRequestStore store) : base()
        {
            _store = store;
        }

        public override async Task<long> Handle(WorkRequestStateChanged @event)
        {
            var request = await _store.Get(@event.EntityId);
            if (request == null)
                return -1;

            request.State = @event.State;
            // Builds a new array with the entry at the end, so History must be non-null. The
            // event's Timestamp is read as Unix milliseconds, so 1000 becomes one second after the
            // epoch.
            request.History = request.History.Append(new RequestHistoryItem
            {
                Comment = @event.Comment,
                CreatedAt = DateTimeOffset.FromUnixTimeMilliseconds(@event.Timestamp),
                State = @event.State
            }).ToArray();

            await _store.Set(request);

            return 0;
        }
    }
}
