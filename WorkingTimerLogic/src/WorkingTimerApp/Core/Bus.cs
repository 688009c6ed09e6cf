/*
 * Records domain events together with their inverse events in the local event store, then starts a
 * push of unsynced events to the server without awaiting it, so publishing returns once the events
 * are stored. The single-event and blocking overloads all lead into the dictionary-based
 * PublishAsync. Commands can also go straight to the remote API gate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorneVex.Core.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using SQLite;
using WorkingTimer.Core.Interfaces;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;

namespace WorkingTimerApp.Core
{
    public partial class Bus : IBus
    {
        readonly IWTEventStore _store;
        readonly IMetadataProvider _metadataProvider;
        readonly Identity _identity;
        readonly IUnsyncedEventsHandler _unsyncedEventHandle;
        readonly ISendEvent _eventSender;
        readonly IAnalytics _analytics;

        readonly CqrsApiGate _cqrsApiGate;

        public Bus(IWTEventStore store, IMetadataProvider metadataProvider, Identity identity,
            IUnsyncedEventsHandler unsyncedEventsHandler, ISendEvent eventSender, IAnalytics analytics, CqrsApiGate cqrsApiGate)
        {
            _store = store;
            _metadataProvider = metadataProvider;
            _identity = identity;
            _unsyncedEventHandle = unsyncedEventsHandler;
            _eventSender = eventSender;
            _analytics = analytics;
            _cqrsApiGate = cqrsApiGate;
        }

        public Task PublishAsync(IEvent @event, IEvent inverseEvent, SQLiteConnection connection = null)
        {
            // Wraps the pair in a one-entry dictionary keyed by the event, so a null event makes
            // the dictionary throw before anything is stored.
            var dico = new Dictionary<IEvent, IEvent> {{@event, inverseEvent }};
            return PublishAsync(dico, connection);            
        }

        public void Publish(IEvent @event, IEvent inverseEvent, SQLiteConnection connection = null)
        {
            // Blocks the caller until saving completes; GetResult rethrows the original exception
            // rather than an AggregateException.
            PublishAsync(@event, inverseEvent, connection).GetAwaiter().GetResult();
        }

        public async Task PublishAsync(IDictionary<IEvent, IEvent> events, SQLiteConnection connection = null)
        {
            if(events == null || events.Count == 0) return;

            // The user id and timestamp are read once, so every event in one batch gets the same
            // account and the same millisecond timestamp.
            long accountId = _identity.GetUserId();
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Declared outside the loop, so an event of neither kind below keeps the previous
            // event's GUID, or Guid.Empty when it comes first.
            Guid profileGuid = Guid.Empty;
            foreach (var ev in events)
            {
                var @event = ev.Key;
                var inverseEvent = ev.Value;

                if (@event is WorkingTimer.Core.Interfaces.IWtEvent wtEvent)
                {
                    profileGuid = wtEvent.ProfileGuid;
                }
                else if (@event is WorkingTimer.Core.Interfaces.IPeopleEvent wtIpeopleEvt)
                {
                    // For people events, the event's own EventId is stored as the profile GUID.
                    profileGuid = wtIpeopleEvt.EventId;
                }

                var eventMessage = new EventDbModel
                {
                    AccountId = accountId,
                    ProfileGuid = profileGuid.ToString(),
                    EntityId = @event.EntityId.ToString(),
                    EntityType = @event.EntityType,
                    EventId = @event.EventId.ToString(),
                    EventType = @event.EventType,
                    Timestamp = timestamp,
                    Data = @event,
                    Metadata = _metadataProvider.Provide(),
                    IsSyncLocaly = true,
                    IsSyncOnServer = false

                };
                // When no inverse is given, the event itself is stored as its own inverse.
                if (inverseEvent == null)
                {
                    inverseEvent = @event;
                }

                // The inverse row carries the forward event's EventId, which links the two rows,
                // but takes its EventType from the inverse event.
                var inverseMessage = new InverseEventDbModel
                {
                    AccountId = accountId,
                    Data = inverseEvent,
                    EventId = @event.EventId.ToString(),
                    EventType = inverseEvent.EventType,
                    Timestamp = timestamp
                };

                // Pairs are saved one at a time in dictionary order. A failed save ends the
                // method, and the later pairs are not saved.
                await _store.Save(eventMessage, inverseMessage, false, connection);
            }

            /*
             * let's push and forget to store the events 
             * **/
            Task.Run(() => _eventSender.TrySendUnsynecEventsAsync());

        }
        // we still have the services where are the async methods called blocking.
        public void Send(ICommand command)
        {
            SendAsync(command).GetAwaiter().GetResult();
        }


        public Task<bool> SendRemoteAsync(ICommand command)
        {
            // Goes straight to the API gate and skips the local event store that publishing uses.
            return _cqrsApiGate.SendCommand(command);
        }
    }
}
