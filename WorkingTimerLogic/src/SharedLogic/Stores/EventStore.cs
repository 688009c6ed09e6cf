/*
 * Stores sync events and their inverse records in the SQLite tables [events] and [inverse_events],
 * and keeps two sync flags per event: is_sync_localy and is_sync_on_server. Save writes an event
 * with its optional inverse record. It either opens its own transaction or runs on a caller's
 * connection so the write can join a larger transaction, and with isMoving it re-creates the event
 * as a new row. The list queries filter by the current user's account id from Identity, while
 * lookups by id or event_id do not. GetEventTypeByName uses reflection to map a stored type name
 * back to a type that implements IWtEvent.
 */
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WorkingTimer.Core.Interfaces;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Models;

namespace WorkingTimer.SharedLogic.Stores
{
    public class EventStore : BaseStore, IWTEventStore
    {
        /// <summary>
        /// typeof(object) is the not-found result of GetEventTypeByName, so callers compare against
        /// it rather than against null.
        /// </summary>
        private static readonly Type EMPTY_TYPE = typeof(object);
        private readonly Identity _identity;
        private readonly IAnalytics _analytics;

        public EventStore(ISQLite sqlite, Identity identity, IAnalytics analytics) : base(sqlite)
        {
            _identity = identity;
            _analytics = analytics;
        }

        [Obsolete]
        public async Task Save(EventDbModel @event)
        {
            // An account id of zero or below counts as missing. The current user's id is filled in
            // before the event is serialized for analytics, so the reported JSON already carries
            // the new AccountId.
            if (@event.AccountId <= 0)
            {
                @event.AccountId = _identity.GetUserId();
                _analytics.TrackEvent("event_witn_no_account", "fail", JsonConvert.SerializeObject(@event), 0);
            }

            // A plain insert, with no inverse record and no explicit transaction.
            await dbHelper.GetAsyncDB().InsertAsync(@event);
        }

        /// <summary>
        /// When connection is null, the action runs in its own transaction. When a connection is
        /// supplied, the action runs directly on it, so the caller owns the transaction and its
        /// commit.
        /// </summary>
        public async Task Save(EventDbModel @event, InverseEventDbModel inverseEvent, bool isMoving = false, SQLiteConnection connection = null)
        {
            if (@event.AccountId <= 0)
            {
                @event.AccountId = _identity.GetUserId();
                _analytics.TrackEvent("event_witn_no_account", "fail", JsonConvert.SerializeObject(@event), 0);
            }

            var action = new Action<SQLiteConnection>((conn) =>
            {
                // Moving writes the event again as a fresh row. Id is reset to 0, both records get
                // the same new timestamp, and the local flag is cleared so the event shows up
                // again in GetLocalUnsync.
                if (isMoving)
                {
                    var eventTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    @event.Id = 0;
                    @event.Timestamp = eventTimestamp;
                    @event.IsSyncLocaly = false;
                    if (inverseEvent != null)
                    {
                        inverseEvent.Id = 0;
                        inverseEvent.Timestamp = eventTimestamp;
                    }

                    // Existing rows with this event_id are removed from both tables on the same
                    // connection before the insert, so only the new copy remains.
                    conn.Execute($"DELETE FROM [events] WHERE event_id = ?", @event.EventId);
                    conn.Execute($"DELETE FROM [inverse_events] WHERE event_id = ?", @event.EventId);
                }

                conn.Insert(@event);
                if (inverseEvent != null)
                    conn.Insert(inverseEvent);
            });

            try
            {
                if (connection == null)
                {
                    // The action runs on the synchronous connection of the transaction, and an
                    // exception inside it rolls the whole write back.
                    await dbHelper.GetAsyncDB().RunInTransactionAsync(conn => action(conn));
                }
                else
                {
                    action(connection);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<EventDbModel> Get(string eventId)
        {
            // Returns the first row for the string event_id, or null when there is none; no
            // account filter is applied.
            return (await dbHelper.GetAsyncDB().QueryAsync<EventDbModel>("SELECT * FROM [events] WHERE event_id = ?", eventId))?.FirstOrDefault();
        }

        public async Task<EventDbModel> Get(long id)
        {
            return (await dbHelper.GetAsyncDB().QueryAsync<EventDbModel>("SELECT * FROM [events] WHERE id = ?", id))?.FirstOrDefault();
        }

        /// <summary>
        /// Returns the current account's events whose row id is the given id or higher. There is no
        /// ORDER BY, so rows come back in whatever order SQLite yields.
        /// </summary>
        public Task<List<EventDbModel>> GetEventsFromId(long id)
        {
            var accountId = _identity.GetUserId();
            var sql = "SELECT * FROM [events] WHERE id >= ? AND account_id = ?";

            return dbHelper.GetAsyncDB().QueryAsync<EventDbModel>(sql, id, accountId);
        }

        public Task<IEnumerable<EventDbModel>> GetServerUnsync()
        {
            // Ordered by row id, which is the default in GetByFilter.
            return GetByFilter("is_sync_on_server = 0");
        }

        public Task<IEnumerable<EventDbModel>> GetLocalUnsync()
        {
            // Ordered by timestamp, so the oldest comes first, and a moved event goes to the end
            // because it got a new timestamp.
            return GetByFilter("is_sync_localy = 0", "timestamp ASC");
        }

        /// <summary>
        /// Appends an account_id placeholder to the filter and binds the current user id to it. For
        /// example, "is_sync_localy = 0" with "timestamp ASC" gives SELECT * FROM [events] WHERE
        /// is_sync_localy = 0 AND account_id = ? ORDER BY timestamp ASC. Because only one value is
        /// bound, the spliced filter text must not contain its own ?.
        /// </summary>
        private async Task<IEnumerable<EventDbModel>> GetByFilter(string filter, string orderBy = null)
        {
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = "id";
            }

            if (string.IsNullOrEmpty(filter))
            {
                filter = $"account_id = ?";
            }
            else
            {
                filter += $" AND account_id = ?";
            }


            var sql = $"SELECT * FROM [events] WHERE {filter} ORDER BY {orderBy}";
            return await dbHelper.GetAsyncDB().QueryAsync<EventDbModel>(sql, _identity.GetUserId());
        }

        public async Task MarkEventsAsServerSync(params string[] eventIds)
        {
            // All updates share one transaction, so either every listed event_id is marked or none
            // is. An empty array updates no rows.
            await dbHelper.GetAsyncDB().RunInTransactionAsync((conn) =>
            {
                foreach (var eventId in eventIds)
                {
                    var sql = "UPDATE [events] SET is_sync_on_server = 1 WHERE event_id = ?";
                    conn.Execute(sql, eventId);
                }
            });
        }

        public Task MarkAsLocalSync(long id)
        {
            return MarkAsLocalSync(id, null);
        }

        public Task MarkAsLocalSync(long id, SQLiteConnection conn)
        {
            return MarkLocalSync(id, true, conn);
        }

        public Task MarkAsLocalUnync(long id)
        {
            return MarkLocalSync(id, false);
        }

        /// <summary>
        /// Shared by the three mark methods. The 0 or 1 is written into the SQL text and only the
        /// id is bound. With a connection, the update runs synchronously on it so it can join the
        /// caller's open transaction, and the returned task is already complete.
        /// </summary>
        private async Task MarkLocalSync(long id, bool synced = true, SQLiteConnection conn = null)
        {
            var sql = $"UPDATE [events] SET is_sync_localy = {(synced ? 1 : 0)} WHERE id = ?";

            if (conn == null)
                await dbHelper.GetAsyncDB().ExecuteAsync(sql, id);
            else
                conn.Execute(sql, id);
        }

        public async Task<EventDbModel> GetLastSyncedEvent()
        {
            // Returns the newest event by timestamp among the current account's server-synced
            // events, or null if there are none.
            return (await dbHelper.GetAsyncDB().QueryAsync<EventDbModel>("SELECT * FROM [events] WHERE is_sync_on_server = 1 AND account_id = ? ORDER BY timestamp DESC", _identity.GetUserId()))?.FirstOrDefault();
        }

        /// <summary>
        /// Searches the assembly of IWtEvent first, then the assembly of InternalRecord, for a type
        /// assignable to IWtEvent whose simple Name matches strType exactly and case-sensitively. A
        /// null, empty or unmatched name yields EMPTY_TYPE. The name "IWtEvent" matches the
        /// interface itself, since IsAssignableFrom is true for a type and itself.
        /// </summary>
        public static Type GetEventTypeByName(string strType)
        {
            Type modelType = EMPTY_TYPE;

            if (!string.IsNullOrEmpty(strType))
            {
                var mainEvType = typeof(IWtEvent);
                modelType = mainEvType.Assembly.GetTypes()
                    .Where(t => mainEvType.IsAssignableFrom(t) && strType.Equals(t.Name))
                    .FirstOrDefault() ?? EMPTY_TYPE;

                if (modelType == EMPTY_TYPE)
                    modelType = typeof(InternalRecord).Assembly.GetTypes()
                        .Where(t => mainEvType.IsAssignableFrom(t) && strType.Equals(t.Name))
                        .FirstOrDefault() ?? EMPTY_TYPE;
            }

            return modelType;
        }

        /// <summary>
        /// An instance wrapper so the static lookup is reachable through the store's interface.
        /// </summary>
        public Type GetEventType(string strType)
        {
            return GetEventTypeByName(strType);
        }

        public async Task<InverseEventDbModel> GetInverseEventByEventId(string eventId)
        {
            // Returns the first inverse record for the event_id, or null when there is none.
            return (await dbHelper.GetAsyncDB().QueryAsync<InverseEventDbModel>("SELECT * FROM [inverse_events] WHERE event_id = ?", eventId))?.FirstOrDefault();
        }

        /// <summary>
        /// Inserts without a transaction and without the removal of old copies that Save does when
        /// moving.
        /// </summary>
        public Task SaveInverseEvent(InverseEventDbModel @event)
        {
            return dbHelper.GetAsyncDB().InsertAsync(@event);
        }

        /// <summary>
        /// Null or empty input returns an empty list without querying. Otherwise one ? is built per
        /// id: three ids give IN (?,?,?), with the ids bound in the same order.
        /// </summary>
        public Task<List<InverseEventDbModel>> GetInverseEvents(string[] eventIds)
        {
            if (eventIds == null || eventIds.Length == 0)
                return Task.FromResult(new List<InverseEventDbModel>());

            var sqlParams = string.Join(",", eventIds.Select(x => "?"));
            return dbHelper.GetAsyncDB().QueryAsync<InverseEventDbModel>($"SELECT * FROM [inverse_events] WHERE event_id IN ({sqlParams})", eventIds.Cast<object>().ToArray());
        }

        /// <summary>
        /// Deletes inverse records whose event is server-synced and has a row id below
        /// invalidEventId, and does nothing for ids of zero or below. With 50, inverse records of
        /// synced events with ids 1 to 49 are removed, while those of id 50 and later stay.
        /// </summary>
        public Task ClearUselessInverseEvents(long invalidEventId, SQLiteConnection conn = null)
        {
            if (invalidEventId <= 0)
                return Task.CompletedTask;

            var sql = "DELETE FROM [inverse_events] WHERE id IN (SELECT ie.id from [inverse_events] ie INNER JOIN [events] e ON e.event_id = ie.event_id WHERE e.id < ? AND e.is_sync_on_server = 1)";
            if (conn == null)
                return dbHelper.GetAsyncDB().ExecuteAsync(sql, invalidEventId);

            // On a caller's connection the delete runs synchronously, and a completed task is
            // returned.
            conn.Execute(sql, invalidEventId);
            return Task.CompletedTask;
        }

        public Task DeleteEvent(long id)
        {
            // Removes only the event row; an inverse record with the same event_id is left in
            // place.
            return dbHelper.GetAsyncDB().ExecuteAsync("DELETE FROM [events] WHERE id = ?", id);
        }

        public async Task<bool> ContainsEventWithId(string eventId)
        {
            var count = await dbHelper.GetAsyncDB().ExecuteScalarAsync<int>($"SELECT count(1) FROM [events] WHERE event_id = ?", eventId);
            // True when at least one row carries this event_id.
            return count > 0;
        }

        public Task MarkAsServerSync(string eventId)
        {
            // Passes the single id into the params array of the batch method, so it still runs in
            // a transaction.
            return MarkEventsAsServerSync(eventId);
        }
    }
}
