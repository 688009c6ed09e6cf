/*
 * Keeps a local SQLite event store in step with the server and replays stored events through
 * handlers, one handler per event type. StartEventSyncLoop repeatedly loads remote events, then
 * sends and publishes local ones. Loading goes through HandleRemoteEvents: it undoes offline
 * unsynced events with their stored inverse events, saves new remote events, saves the offline
 * ones again, and replays every locally unhandled event. Two static semaphores are shared by all
 * instances; every path that takes both takes _semaphorNewerHandlers before _semaphor. A per-user
 * preference holds the first event that could not be handled, and TryReloadEventsWithNewerHandlers
 * replays from that event once its handler's version is high enough.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using LorneVex.Core.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using SQLite;
using WorkingTimer.Core;
using WorkingTimer.Core.Events;
using WorkingTimer.Core.Events.PeriodInfo;
using WorkingTimer.Core.Interfaces;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.SharedLogic.Handlers;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using WorkingTimerApp.Core.Queries.Api;
using YearInfoModified = LorneVex.WorkingTimer.Core.Events.PeriodInfo.YearInfoModified;
using MonthInfoModified = LorneVex.WorkingTimer.Core.Events.PeriodInfo.MonthInfoModified;
using PeriodInfoModified = LorneVex.WorkingTimer.Core.Events.PeriodInfoModified;

namespace WorkingTimer.SharedLogic.Logic
{
    public class CloudManager
    {
        /// <summary>
        /// Static, so loading and replaying are serialized across every instance, not just this
        /// one.
        /// </summary>
        private static readonly SemaphoreSlim _semaphor = new SemaphoreSlim(1);

        /// <summary>
        /// Held for a whole sync-loop pass, including its delays, and for the whole reload of
        /// events, so a reload waits until the current pass ends.
        /// </summary>
        private static readonly SemaphoreSlim _semaphorNewerHandlers = new SemaphoreSlim(1);

        private readonly IAnalytics _analytics;
        private readonly Identity _identity;
        private readonly IEventApiGate _apiGate;
        private readonly ISyncManager _syncManager;
        private readonly IWTEventStore _store;
        private readonly IProfileStore _profileStore;
        private readonly IFinanceModelsStore _finModelStore;
        private readonly INotesStore _noteStore;
        private readonly IWorkDaysStore _workDayStore;
        private readonly IPeriodInfoStore _periodInfoStore;
        private readonly EventSyncStartObservable _startObs;
        private readonly EventSyncDoneObservable _doneObs;
        private readonly WorkDaysSyncObservable _workDayObs;
        private readonly NotesSyncObservable _noteObs;
        private readonly IServiceScope _scope;
        private readonly IPreferenceStore _prefs;
        private readonly ISendEvent _sendEvent;
        private readonly ISQLite _sqlHelper;

        /// <summary>
        /// Event type to handler type, built once by reflection in the constructor.
        /// </summary>
        private Dictionary<Type, Type> _handlersMap = new();
        /// <summary>
        /// Handler instances resolved so far, keyed by event type; see TryGetHandlerInstance.
        /// </summary>
        private Dictionary<Type, IHandle> _handlers = new();
        private readonly CqrsApiGate _cqrsApiGate;
        private readonly BaseConfig _config;
        private readonly IConnectionValidator _connValidator;

        /// <summary>
        /// Matches an EntityId whose value is a number (quoted or not) or null, followed by a
        /// comma. GetEventFromDbModel replaces the value with the empty Guid as a quoted string,
        /// e.g. "EntityId": 42, becomes "EntityId": "&lt;empty guid&gt;",.
        /// </summary>
        private static readonly Regex BadEntityIdSanitizedRegex = new Regex("\"EntityId\":\\s*(([\"]{0,1}[0-9]*[\"]{0,1})|(null)),", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Same idea for a null ProfileGuid, which is replaced with the quoted empty Guid.
        /// </summary>
        private static readonly Regex BadProfileGuidSanitizedRegex = new Regex("\"ProfileGuid\":\\s*null,", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private readonly IInverseEventProvider _inverseEventProvider;


        public CloudManager(IAnalytics analytics, Identity identity,
            IEventApiGate apiGate, ISyncManager syncManager, IWTEventStore store, IProfileStore profileStore,
            IFinanceModelsStore finModelStore, INotesStore noteStore, IWorkDaysStore workDayStore,
            IPeriodInfoStore periodInfoStore, EventSyncStartObservable startObs, EventSyncDoneObservable doneObs,
            WorkDaysSyncObservable workDayObs, NotesSyncObservable noteObs, IConnectionValidator connValidator,
            IServiceScope scope, IPreferenceStore prefs, ISendEvent sendEvent, ISQLite sqlHelper,
            CqrsApiGate cqrsApiGate, BaseConfig config, IInverseEventProvider inverseEventProvider
        )
        {
            _analytics = analytics;
            _identity = identity;
            _apiGate = apiGate;
            _syncManager = syncManager;
            _store = store;
            _profileStore = profileStore;
            _finModelStore = finModelStore;
            _noteStore = noteStore;
            _workDayStore = workDayStore;
            _periodInfoStore = periodInfoStore;
            _startObs = startObs;
            _doneObs = doneObs;
            _workDayObs = workDayObs;
            _noteObs = noteObs;
            _scope = scope;
            _prefs = prefs;
            _sendEvent = sendEvent;
            _sqlHelper = sqlHelper;
            _cqrsApiGate = cqrsApiGate;
            _config = config;
            _inverseEventProvider = inverseEventProvider;
            _connValidator = connValidator;

            // Building the map throws if two handlers target the same event type, because
            // ToDictionary rejects duplicate keys.
            _handlersMap = GetAviableHandlers();
        }


        /// <summary>
        /// Each pass loads cloud events, sends unsynced events, then publishes the last events, and
        /// waits 7 s before the next pass. With no identity, or with an anonymous sign-in, it waits
        /// 10 s instead. The token is checked only at the top of the loop. With onlyInit the loop
        /// stops after the first pass that completes; a pass that throws is retried.
        /// </summary>
        public async Task StartEventSyncLoop(CancellationToken clToken, bool onlyInit = false)
        {
            while (!clToken.IsCancellationRequested)
            {
                await _semaphorNewerHandlers.WaitAsync();
                try
                {
                    // continue still runs the finally block, so the semaphore is released before
                    // the next pass.
                    if (!_identity.HasSomeIdentity() || _identity.IsSignInAnonymous())
                    {
                        await Task.Delay(10000);
                        continue;
                    }


                    // Passing false skips the old-data sync on every loop pass.
                    await TryLoadCloudEvents(false);

                    // The last-sync time is set only when the send reports success.
                    if (await _sendEvent.TrySendUnsynecEventsAsync())
                        _syncManager.SetLastSync();

                    var unsyncedEvents = await _apiGate.GetLastEvents();
                    // An empty list skips publishing, and the last-sync time is set only if
                    // publishing succeeds.
                    if (unsyncedEvents.Any() && await _apiGate.PublishEvents(unsyncedEvents))
                        _syncManager.SetLastSync();


                    if(onlyInit)
                        break;

                    await Task.Delay(7000);
                }
                catch (Exception e)
                {
                    _analytics.TrackException(e);
                    // The wait happens inside catch, before finally releases the semaphore, so the
                    // lock is held for the 10 s back-off.
                    await Task.Delay(10000);

                    continue;
                }
                finally
                {
                    _semaphorNewerHandlers.Release();
                }
            }
        }

        /// <summary>
        ///  load remote events && handle local
        /// </summary>
        public async Task TryLoadCloudEvents(bool tryLoadOldData = true, bool runInTransaction = true)
        {
            // Reported to done observers in finally, whichever way the method exits.
            var isSyncOk = true;

            try
            {
                await _semaphor.WaitAsync();


                // The early return still runs finally, which releases the lock and notifies done
                // with true.
                if (_identity.IsSignInAnonymous() || !await _connValidator.IsConnected())
                    return;

                await _startObs.Notify();

                if (tryLoadOldData)
                {
                    await _syncManager.TrySyncOldDataWithCurrentAccount();
                }


                // With the IsPeople config, events come from a CQRS query; otherwise they come
                // from the event API.
                var remoteEvents = _config.IsPeople
                    ? await _cqrsApiGate.SendQuery<LoadPeopleEventsQuery, List<EventDbModel>>(new LoadPeopleEventsQuery())
                    : await _apiGate.GetRemoteEvents();

                // Null means the fetch failed, while an empty list still goes through
                // HandleRemoteEvents.
                if (remoteEvents == null)
                {
                    isSyncOk = false;
                    return;
                }


                // Failures rethrown by HandleRemoteEvents land in the catch below and mark the
                // sync as failed.
                await HandleRemoteEvents(remoteEvents, runInTransaction);
            }
            catch (Exception e)
            {
                _analytics.TrackException(e);
                isSyncOk = false;
            }
            finally
            {
                _semaphor.Release();

                // Errors from observers are swallowed, so they can't escape the finally block.
                try
                {
                    await _doneObs.Notify(isSyncOk);
                }
                catch
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Replays the stored events from the marked first invalid event, but only when a handler
        /// for that event's type now exists with a version at least as high as the event's.
        /// Otherwise the method returns and the mark stays.
        /// </summary>
        public async Task TryReloadEventsWithNewerHandlers()
        {
            await _semaphorNewerHandlers.WaitAsync();
            try
            {
                await _semaphor.WaitAsync();
                try
                {
                    Func<SQLiteConnection, long, Task> inner = async (conn, invalidEventId) =>
                    {
                        // Newest id first, so rollback undoes the latest changes first.
                        var eventsToRollback = (await _store.GetEventsFromId(invalidEventId)).OrderByDescending(x => x.Id);

                        await RollbackEvents(eventsToRollback, conn);

                        // The same events are then handled again in ascending id order, inside the
                        // same transaction.
                        foreach (var item in eventsToRollback.OrderBy(x => x.Id))
                            await HandleEvent(item, conn);

                        await _store.ClearUselessInverseEvents(invalidEventId, conn);
                    };

                    var firstInvalidEventId = GetFirstInvalidEventId();
                    // A value of 0 means no event is marked as invalid.
                    if (firstInvalidEventId <= 0)
                        return;

                    var ev = await _store.Get(firstInvalidEventId);
                    var evtTypePair = GetEventFromDbModel(ev);
                    if (!evtTypePair.HasValue)
                        return;

                    var (wtEvent, eventType) = evtTypePair.Value;
                    var handler = TryGetHandlerInstance(eventType);
                    if (handler == null || handler.Version < wtEvent.Version)
                        return;

                    // Rollback, replay and cleanup share one transaction.
                    await _sqlHelper.GetAsyncDB().RunInTransactionWithWaiting(conn => inner(conn, firstInvalidEventId), _analytics);
                }
                catch (Exception e)
                {
                    _analytics.TrackException(e);
                }
                finally
                {
                    _semaphor.Release();
                }
            }
            finally
            {
                _semaphorNewerHandlers.Release();
            }
        }


        /// <summary>
        /// Pairs each event's EventId with its first inverse event (or null) and the event itself,
        /// and applies those inverse events newest timestamp first. Returns the map so callers can
        /// save each event again with its original inverse event. Duplicate EventIds in the input
        /// make ToDictionary throw.
        /// </summary>
        private async Task<Dictionary<string, (InverseEventDbModel offlineEvent, EventDbModel store)>> RollbackEvents(IEnumerable<EventDbModel> events, SQLiteConnection connection)
        {
            var offlineInvEvents = await _store.GetInverseEvents(events.Select(e => e.EventId).ToArray());


            var offlineEventsMap = events.ToDictionary(x => x.EventId, x => (offlineInvEvents.FirstOrDefault(y => y.EventId == x.EventId), x));
            foreach (var invEvent in offlineInvEvents.OrderByDescending(x => x.Timestamp))
                if (offlineEventsMap[invEvent.EventId].x != null)
                    await RollbackEvent(invEvent, connection);
            return offlineEventsMap;
        }

        public async Task HandleRemoteEvents(IEnumerable<EventDbModel> events, bool runInTransaction = true)
        {
            // conn is null when no transaction is used; the store and the handlers then get a null
            // connection.
            Func<SQLiteConnection, Task> inner = async conn =>
            {
                try
                {
                    // Local events the server hasn't confirmed yet; their effects are undone
                    // before remote events are stored.
                    var offlineEvents = await _store.GetServerUnsync();

                    var offlineEventsMap = await RollbackEvents(offlineEvents, conn);
                    // Only remote events not already stored are saved. If building an inverse
                    // event fails, the error is tracked and the event is saved with a null
                    // inverse.
                    foreach (var item in events)
                        if (await _store.Get(item.EventId) == null)
                        {
                            var invEvent = (InverseEventDbModel)null;
                            try
                            {
                                invEvent = await _inverseEventProvider.Provide(item);
                            }
                            catch (Exception e)
                            {
                                _analytics.TrackException(e);
                            }

                            item.IsSyncOnServer = true;
                            await _store.Save(item, invEvent, connection: conn);
                        }

                    // Offline events are saved again in ascending id order, with the inverse event
                    // taken from the rollback map.
                    foreach (var item in offlineEvents.OrderBy(x => x.Id))
                        if (offlineEventsMap.ContainsKey(item.EventId))
                        {
                            var invEvent = offlineEventsMap[item.EventId].offlineEvent;
                            await _store.Save(item, invEvent, true, conn);
                        }

                    // Replays all locally unhandled events on the same connection.
                    await HandleLocalEvents(conn);
                    await _store.ClearUselessInverseEvents(GetFirstInvalidEventId(), conn);
                }
                catch (Exception e)
                {
                    _analytics.TrackException(e);
                    // Rethrown so the caller sees the failure; TryLoadCloudEvents then reports the
                    // sync as failed.
                    throw;
                }
            };

            if (runInTransaction)
                await _sqlHelper.GetAsyncDB().RunInTransactionWithWaiting(inner, _analytics);
            else
                await inner(null);
        }

        /// <summary>
        /// Finds every concrete IHandle type in this assembly. Each is keyed by the first generic
        /// argument of its base type, so a handler must derive from a generic base whose first
        /// argument is its event type.
        /// </summary>
        private Dictionary<Type, Type> GetAviableHandlers()
        {
            var handleType = typeof(IHandle);

            return GetType()
                .Assembly.GetTypes()
                .Where(t =>
                    !t.IsInterface
                    && !t.IsAbstract
                    && handleType.IsAssignableFrom(t)
                )
                .ToDictionary(h => h.BaseType?.GetGenericArguments()[0], x => x);
        }


        /// <summary>
        /// Resolves a handler from the scope on first use and caches it. A null result from
        /// GetService is cached as well.
        /// </summary>
        private IHandle TryGetHandlerInstance(Type eventType)
        {
            if (_handlers.ContainsKey(eventType))
                return _handlers[eventType];

            if (!_handlersMap.ContainsKey(eventType))
                return null;

            var handlerType = _handlersMap[eventType];
            var handler = (IHandle)_scope.ServiceProvider.GetService(handlerType);
            _handlers[eventType] = handler;

            return handler;
        }


        /// <summary>
        /// Handles ProfileCreated events first, then CompanyCreated, then all others, each group in
        /// the order the store returns it. With no events, it just notifies done with true.
        /// </summary>
        private async Task HandleLocalEvents(SQLiteConnection connection = null)
        {
            var events = await _store.GetLocalUnsync();
            if (!events.Any())
            {
                await _doneObs.Notify(true);
                return;
            }

            var profileCreatedEvents = events.Where(x => x.EventType == nameof(ProfileCreated));
            var companyCreatedEvents = events.Where(x => x.EventType == nameof(CompanyCreated));
            var otherEvents = events.Where(x => x.EventType != nameof(ProfileCreated) && x.EventType != nameof(CompanyCreated));

            foreach (var item in profileCreatedEvents)
                await HandleEvent(item, connection);

            foreach (var item in companyCreatedEvents)
                await HandleEvent(item, connection);

            foreach (var item in otherEvents)
                await HandleEvent(item, connection);

            // Batch notifications are sent once, after every event has been handled.
            await _workDayObs.NotifyBatch();
            await _noteObs.NotifyBatch();

            // TryLoadCloudEvents notifies done again in its finally, so one load can produce two
            // done notifications.
            await _doneObs.Notify(true);
        }

        /// <summary>
        /// Applies one inverse event with the handler for its type. Unknown types (the store
        /// returns object) and types without a handler are skipped silently.
        /// </summary>
        private async Task RollbackEvent(InverseEventDbModel item, SQLiteConnection connection)
        {
            var eventType = _store.GetEventType(item.EventType);
            if (eventType == typeof(object))
                return;

            var wtEvent = GetEventFromDbModel(item.Data, item.AccountId, eventType);
            var handler = TryGetHandlerInstance(eventType);

            if (handler != null)
            {
                // The connection is set only for this call, then cleared, because the cached
                // handler instance is reused.
                handler.DbConnection = connection;
                await handler.Handle(wtEvent);
                handler.DbConnection = null;
            }
        }

        private IWtEvent GetEventFromDbModel(object eventData, long accountId, Type type)
        {
            // Sanitizing runs on the text of eventData even when the data is already an event
            // object and the JSON is not used.
            var sanitizedJson = BadEntityIdSanitizedRegex.Replace(eventData.ToString(), $@"""EntityId"": ""{Guid.Empty}"",");
            sanitizedJson = BadProfileGuidSanitizedRegex.Replace(sanitizedJson, $@"""ProfileGuid"": ""{Guid.Empty}"",");

            try
            {
                // Data that is already an IWtEvent is used as is; otherwise the sanitized JSON is
                // deserialized as the given type.
                var wtEvent = (IWtEvent)Convert.ChangeType(typeof(IWtEvent).IsAssignableFrom(eventData.GetType()) ? eventData : JsonConvert.DeserializeObject(sanitizedJson, type), type);
                // The AccountId is filled in from the database row only when the event itself has
                // none.
                if (wtEvent.AccountId == 0 && accountId != 0)
                    wtEvent.AccountId = accountId;


                return wtEvent;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A stored PeriodInfoModified is read as all three period types and takes the most
        /// specific one. For example, Day 0 and Month 3 gives MonthInfoModified, and Day 0 with
        /// Month 0 gives YearInfoModified. item.EventType is rewritten to match. Returns null for
        /// types the store doesn't know.
        /// </summary>
        public (IWtEvent, Type)? GetEventFromDbModel(EventDbModel item)
        {
            IWtEvent wtEvent = null;
            if (item.EventType == nameof(PeriodInfoModified))
            {
                var year = JsonConvert.DeserializeObject<YearInfoModified>(item.DataJson);
                var month = JsonConvert.DeserializeObject<MonthInfoModified>(item.DataJson);
                var day = JsonConvert.DeserializeObject<DayInfoModified>(item.DataJson);

                if (day.Day > 0)
                {
                    item.EventType = nameof(DayInfoModified);
                    wtEvent = day;
                }
                else if (month.Month > 0)
                {
                    item.EventType = nameof(MonthInfoModified);
                    wtEvent = month;
                }
                else
                {
                    item.EventType = nameof(YearInfoModified);
                    wtEvent = year;
                }
            }

            var type = _store.GetEventType(item.EventType);
            if (type == typeof(object))
                return null;

            // Deserializes only when the period branch above produced nothing.
            wtEvent = wtEvent ?? GetEventFromDbModel(item.Data, item.AccountId, type);
            return (wtEvent, type);
        }

        /// <summary>
        /// Dispatches one stored event to its handler. Events with neither an account nor a profile
        /// are skipped and stay unsynced. Event types without a handler, or with only an older
        /// handler version, are recorded as the first invalid event. CompanyEmployeeConfirmed
        /// events are only marked as synced. The event is marked as synced only when the handler
        /// returns Ok.
        /// </summary>
        private async Task HandleEvent(EventDbModel item, SQLiteConnection connection = null)
        {
            var evtTypePair = GetEventFromDbModel(item);
            if (!evtTypePair.HasValue)
                return;
            var (wtEvent, type) = evtTypePair.Value;

            if ((wtEvent.AccountId == 0 && wtEvent.ProfileGuid == Guid.Empty) || !_handlersMap.ContainsKey(type))
            {
                if (!_handlersMap.ContainsKey(type))
                    SaveInvalidHandleMark(item.Id);

                return;
            }

            if (type == typeof(CompanyEmployeeConfirmed))
            {
                await _store.MarkAsLocalSync(item.Id, connection);
                return;
            }

            var isVersionOk = false;

            var handler = TryGetHandlerInstance(type);
            if (handler == null || handler.Version < wtEvent.Version)
            {
                SaveInvalidHandleMark(item.Id);
                return;
            }

            isVersionOk = true;

            handler.DbConnection = connection;
            var handleResult = await handler.Handle(wtEvent);
            if (handleResult == HandleResult.Ok)
                await _store.MarkAsLocalSync(item.Id, connection);
            handler.DbConnection = null;

            // Clears the invalid mark once the marked event reaches its handler, even if the
            // handler did not return Ok.
            if (isVersionOk && GetFirstInvalidEventId() == item.Id)
                _prefs.SetValue($"frst_invld_event_id_{_identity.GetUserId()}", 0L);
        }

        public long GetFirstInvalidEventId()
        {
            // Stored per user id; 0 means no event is marked.
            return _prefs.GetValue($"frst_invld_event_id_{_identity.GetUserId()}", 0L);
        }

        private void SaveInvalidHandleMark(long eventId)
        {
            var key = $"frst_invld_event_id_{_identity.GetUserId()}";
            // Only the first failure is kept. For example, if events 12 and then 15 fail, the mark
            // stays 12 until it is reset to 0.
            if (_prefs.GetValue<long>(key) > 0)
                return;

            _prefs.SetValue(key, eventId);
        }
    }
}
