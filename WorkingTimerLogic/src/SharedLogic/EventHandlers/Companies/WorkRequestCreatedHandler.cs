/*
 * Turns a WorkRequestCreated event into a stored Request copied field by field from the event. A
 * request already stored under the same EntityId is left untouched and the handler returns -1.
 * Otherwise it returns 0 after saving.
 */
using WorkingTimer.Core.Events.App;
using WorkingTimer.Core.Enums;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.EventHandlers.Companies
{
    public class WorkRequestCreatedHandler : BaseWTEventHandler<WorkRequestCreated>
    {
        private readonly IRequestStore _store;
        private readonly IStringProvider _stringProvider;

        public override int Version => 1;

        public WorkRequestCreatedHandler(IRequestStore store, IStringProvider stringProvider) : base()
        {
            _store = store;
            _stringProvider = stringProvider;
        }

        public override async Task<long> Handle(WorkRequestCreated @event)
        {
            var request = await _store.Get(@event.EntityId);
            if (request != null)
                return -1;

            // The state is set to Pending whatever the event holds, and the request-type enum is
            // stored as its integer value. History is not set here.
            request = new Request
            {
                AccountId = @event.AccountId,
                Timestamp = @event.Timestamp,
                EntityId = @event.EntityId,
                RequestType = (int)@event.RequestType,
                SenderId = @event.SenderId,
                Sender = @event.SenderName,
                ReceiverId = @event.ReceiverId,
                ReceiverName = @event.ReceiverName,
                State = WorkRequestState.Pending,
            };

            await _store.Set(request);

            return 0;
        }
    }
}
