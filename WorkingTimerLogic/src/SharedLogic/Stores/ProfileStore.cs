/*
 * Stores work profiles in the SQLite `profile` table, scoped to the account id supplied by
 * `Identity`. The create, update, delete, calendar and legacy-sync writes run either on a
 * connection the caller passes in or in a new transaction. Except during legacy sync, they publish
 * a domain event through the bus only for signed-in, non-anonymous changes that did not come from
 * an incoming event. Each event is paired with an undo event and sent on the same connection as
 * the write. The lookup helpers build SQL filter strings, and a lookup that finds a row without a
 * guid assigns one and saves it through `SetProfile`. Rows with account id 0 can be detected and
 * moved to the current account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MassTransit;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using SQLite;
using WorkingTimer.Core.Events;
using WorkingTimer.Core.Events.Profile;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.Stores
{
    public class ProfileStore : BaseStore, IProfileStore
    {
        /// <summary>
        /// Supplies the current user id used to scope every account-filtered query, and the
        /// anonymous check that suppresses events.
        /// </summary>
        private readonly Identity _identity;
        private readonly IAnalytics _analytics;
        /// <summary>
        /// Publishes an event together with its undo event on the same SQLite connection as the
        /// write.
        /// </summary>
        private readonly IBus _bus;

        public ProfileStore(ISQLite sqlite, Identity identity, IBus bus, IAnalytics analytics) : base(sqlite)
        {
            _identity = identity;
            _bus = bus;
            _analytics = analytics;
        }

        /// <summary>
        /// Changes only the selection flag of the one row with this id and publishes no event;
        /// other rows keep their flag.
        /// </summary>
        public Task ChangeSelection(long id, bool isSelected)
        {
            return dbHelper.GetAsyncDB().ExecuteAsync("UPDATE [profile] SET is_selected = ? WHERE id = ?", isSelected, id);
        }

        /// <summary>
        /// The original id decides insert or update: id 0 or below inserts, and so does any id when
        /// `isForce` is set; otherwise the existing row is updated. For example, id 0 inserts, id 5
        /// updates, and id 5 with `isForce` inserts.
        /// </summary>
        public async Task SetProfile(Profile profile, bool isForce = false, bool isFromEvent = false, SQLiteConnection connection = null)
        {
            // Computed once, before the transaction body runs. Both the insert and update branches
            // use it.
            var canPublishEvent = !isFromEvent && !_identity.IsSignInAnonymous();
            // Captured before the lambda because `Insert` writes the generated key back into
            // `profile.Id`. The branch choice must use the caller's id, not that key.
            var profileId = profile.Id;
            // The account is always overwritten with the signed-in user, whatever the caller set.
            profile.AccountId = _identity.GetUserId();
            // A guid is assigned up front so the row and any event built from it carry the same
            // identifier.
            if (profile.ProfileGuid == Guid.Empty)
            {
                profile.ProfileGuid = NewId.NextGuid();
            }

            var func = new Func<SQLiteConnection, Task>(async conn =>
            {
                try
                {
                    // A lookup happens only for a positive id. The row read here, before any
                    // write, is what the update branch uses to build the undo event.
                    var profileInDB = profile.Id > 0 ? await GetProfile(profile.Id, conn) : null;
                    if (profileInDB != null)
                    {
                        profile.Id = profileInDB.Id;
                    }
                    if (profileId <= 0 || isForce)
                    {
                        conn.Insert(profile);
                        // An id still 0 after `Insert` means no key was generated, and this is
                        // treated as a failed create.
                        if (profile.Id == 0)
                        {
                            throw new DbException(
                                $"Unable to create profile. {profile}");
                        }
                        if (canPublishEvent)
                        {
                            var createdProfile = GetCreatedEvent(profile);
                            // The undo of a create is a delete of the same guid.
                            var undoProfile = GetDeletedEvent(profile);
                            await _bus.PublishAsync(createdProfile, undoProfile, conn);
                        }
                    }
                    else
                    {
                        var updated = conn.Update(profile);
                        // `Update` returns the number of rows changed; 0 means no row has this
                        // primary key.
                        if (updated == 0)
                        {
                            throw new KeyNotFoundException($"Unable to find profile with guid '{profile.ProfileGuid}'");
                        }
                        if (canPublishEvent)
                        {
                            var profileModified = GetModifiedEvent(profile);
                            // The undo is built from the row as it was before `Update`, so
                            // replaying it restores the old values.
                            var undoProfile = GetModifiedEvent(profileInDB);
                            await _bus.PublishAsync(profileModified, undoProfile, conn);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and then rethrown, so the surrounding transaction or
                    // caller still sees the failure.
                    _analytics.TrackException(ex);
                    throw;
                }
            });

            // A caller-supplied connection means the work joins the caller's transaction instead
            // of starting a new one through `RunInTransactionWithWaiting`.
            if (connection != null)
            {
                await func(connection);
            }
            else
            {
                await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(func, _analytics);
            }
        }

        /// <summary>
        /// Deleting a missing id is a no-op, with no error and no event, so repeating the call is
        /// harmless.
        /// </summary>
        public async Task DeleteProfile(long id, bool isFromEvent = false, SQLiteConnection connection = null)
        {
            var func = new Func<SQLiteConnection, Task>(async conn =>
            {
                var profile = await GetProfile(id, conn);
                if (profile == null)
                {
                    //profile already deleted.
                    return;
                }
                conn.Delete(profile);
                if (!isFromEvent && !_identity.IsSignInAnonymous())
                {
                    var deleteProfile = GetDeletedEvent(profile);
                    // The undo of a delete is a create event rebuilt from the row just removed, so
                    // it carries all of that row's settings.
                    var undoProfile = GetCreatedEvent(profile);
                    await _bus.PublishAsync(deleteProfile, undoProfile, conn);
                }
            });

            if (connection != null)
            {
                await func(connection);
            }
            else
            {
                await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(func, _analytics);
            }
        }

        /// <summary>
        /// Runs synchronously on the given connection and removes only the current account's rows.
        /// No events are published.
        /// </summary>
        public void DeleteAllProfiles(SQLiteConnection db)
        {
            db.Execute("DELETE FROM [profile] WHERE account_id = ?", _identity.GetUserId());
        }
        
        public Task<Profile> GetProfile(long id, SQLiteConnection connection = null)
        {
            return GetProfileWithFilter($"id = {id}", connection);
        }

        public Task<Profile> GetProfile(Guid profileId)
        {
            // Not limited to the current account. The guid is written into the SQL as text in the
            // default lower-case, hyphenated form.
            return GetProfileWithFilter($"profile_id = '{profileId}'");
        }

        /// <summary>
        /// The query has no ORDER BY, so if several rows are marked selected, which one comes back
        /// is up to SQLite.
        /// </summary>
        public Task<Profile> GetSelectedProfile()
        {
            return GetProfileWithFilter($"is_selected = 1 AND account_id = {_identity.GetUserId()}");
        }

        /// <summary>
        /// Returns the first matching row or null. With a connection it reads synchronously through
        /// `FindWithQuery`; without one it reads through the async database.
        /// </summary>
        private async Task<Profile> GetProfileWithFilter(string filter, SQLiteConnection connection = null)
        {
            var query = $"SELECT * FROM [profile] WHERE {filter}";
            var profile = connection == null ? (await dbHelper.GetAsyncDB().QueryAsync<Profile>(query)).FirstOrDefault() : connection.FindWithQuery<Profile>(query);
            // A row found without a guid is given a new one and written back through `SetProfile`
            // on the same connection, which may publish a modified event, before it is returned.
            if (profile != null && profile.ProfileGuid == Guid.Empty)
            {
                profile.ProfileGuid = NewId.NextGuid();
                await SetProfile(profile, connection: connection);
            }
            return profile;
        }

        public async Task<IReadOnlyCollection<Profile>> GetAllProfiles(bool newDataOnly = false, SQLiteConnection connection = null)
        {
            // The user id is written directly into the SQL text.
            var queryAccountId = $"account_id = {_identity.GetUserId()}";
            var newDataFilter = string.Empty;
            if (newDataOnly)
            {
                // With `newDataOnly`, rows whose `profile_id` column is NULL or empty are left
                // out.
                newDataFilter = " AND profile_id IS NOT NULL AND profile_id != ''";
            }
            var filter = queryAccountId + newDataFilter;
            var query = $"SELECT * FROM [profile] WHERE {filter}";

            var listProfiles = connection == null
                ? (await dbHelper.GetAsyncDB().QueryAsync<Profile>(query))
                : connection.Query<Profile>(query);
            return Sanitize(listProfiles);
        }

        /// <summary>
        /// Keeps the first row for each id, in query order, so ids 1, 1, 2 come back as 1, 2.
        /// </summary>
        private IReadOnlyCollection<Profile> Sanitize(IEnumerable<Profile> profiles)
        {
            return profiles
                .GroupBy(x => x.Id)
                .Select(g => g.First())
                .ToList()
                .AsReadOnly();
        }

        private ProfileCreated GetCreatedEvent(Profile profile)
        {
            return new ProfileCreated(NewId.NextGuid(), profile.ProfileGuid, profile.ProfileGuid, profile.AccountId)
            {
                BreakTime = profile.BreakTime,
                CashPerHour = profile.CashPerHour,
                Holidays = profile.Holidays,
                Name = profile.Name,
                PlannedIn = profile.PlannedIn,
                PlannedOut = profile.PlannedOut,
                TimeRound = profile.TimeRound,
                WeekStartDay = profile.WeekStartDay,
                WorkDaysFlags = profile.WorkDaysFlags,
                WorkPeriod = profile.WorkPeriod,
                Worktime = profile.Worktime,
                Currency = profile.Currency,
                Country = profile.Country,
                OvertimeFundRetention = profile.OvertimeFundRetention,
                SickDays = profile.SickDays,
                Type = profile.Type,
            };
        }

        private ProfileModified GetModifiedEvent(Profile profile)
        {
            return new ProfileModified(NewId.NextGuid(), profile.ProfileGuid, profile.ProfileGuid, _identity.GetUserId())
            {
                BreakTime = profile.BreakTime,
                CashPerHour = profile.CashPerHour,
                Holidays = profile.Holidays,
                Name = profile.Name,
                PlannedIn = profile.PlannedIn,
                PlannedOut = profile.PlannedOut,
                TimeRound = profile.TimeRound,
                WeekStartDay = profile.WeekStartDay,
                WorkDaysFlags = profile.WorkDaysFlags,
                WorkPeriod = profile.WorkPeriod,
                Worktime = profile.Worktime,
                Currency = profile.Currency,
                Country = profile.Country,
                OvertimeFundRetention = profile.OvertimeFundRetention,
                SickDays = profile.SickDays,
                Type = profile.Type,
            };
        }

        private ProfileDeleted GetDeletedEvent(Profile profile)
        {
            return new ProfileDeleted(NewId.NextGuid(), profile.ProfileGuid, profile.ProfileGuid, _identity.GetUserId());
        }

        /// <summary>
        /// Rows with account id 0 belong to no account and are the ones `SyncOldData` moves.
        /// </summary>
        public async Task<bool> HaveOldData()
        {
            var db = dbHelper.GetAsyncDB();
            var query = "SELECT COUNT(*) FROM [profile] WHERE account_id = 0";
            return await db.ExecuteScalarAsync<int>(query) > 0;
        }

        public async Task SyncOldData()
        {
            var db = dbHelper.GetAsyncDB();
            var query = "SELECT * FROM [profile] WHERE account_id = 0";
            var profilesToSync = await db.QueryAsync<Profile>(query);
            var accountId = _identity.GetUserId();
            // Each row gets its own transaction, and a failure is only logged. One failing row
            // does not stop the rest from being moved.
            foreach (var profile in profilesToSync)
            {
                profile.AccountId = accountId;
                if (profile.ProfileGuid == Guid.Empty)
                {
                    profile.ProfileGuid = NewId.NextGuid();
                }
                try
                {
                    await db.RunInTransactionWithWaiting(async conn =>
                    {
                        // A create event with a delete undo is published only when exactly one row
                        // was updated.
                        if(conn.Update(profile) == 1){
                            var createProfile = GetCreatedEvent(profile);
                            var undoProfile = GetDeletedEvent(profile);
                            await _bus.PublishAsync(createProfile, undoProfile, conn);
                        }
                    }, _analytics);
                }
                catch (Exception ex)
                {
                    _analytics.TrackException(ex);
                }
            }
        }

        public async Task<IReadOnlyCollection<Profile>> GetAllExceptGuids(IEnumerable<string> guids)
        {
            var db = dbHelper.GetAsyncDB();
            // Both the supplied guids and the column are lower-cased, so the comparison ignores
            // case.
            var exceptGuids = guids.Select(x => (object)x.ToLower()).ToArray();
            // An empty list becomes a single empty-string literal, so the SQL stays valid. For
            // example, two guids give `?, ?`, and none gives `''`. A row whose `profile_id` is
            // NULL never matches, because `NOT IN` against NULL is not true.
            var placeholders = exceptGuids.Length > 0 ? string.Join(", ", exceptGuids.Select(x => "?")) : "''";
            var guidColumn = "lower(profile_id)";
            var filter = $"account_id = {_identity.GetUserId()} AND {guidColumn} not in ({placeholders})";
            var query = $"SELECT * FROM [profile] WHERE {filter}";

            return (await db.QueryAsync<Profile>(query, exceptGuids)).AsReadOnly();
        }

        /// <summary>
        /// Writes only the per-day work hours, stored as the text from `WorkHoursPerDayStr`. The
        /// published event carries all seven day values.
        /// </summary>
        public async Task SaveCalendarSettings(Profile profile, bool isFromEvent = false, SQLiteConnection connection = null)
        {
            // The old row is read before the transaction and outside the supplied connection. Its
            // values become the undo event.
            var oldProfile = await GetProfile(profile.Id);
            var func = new Func<SQLiteConnection, Task>(async conn =>
            {
                conn.Execute("UPDATE [profile] SET work_hours_per_day = ? WHERE id = ?",
                        profile.WorkHoursPerDayStr,
                        profile.Id);

                // The column is still updated when events are suppressed; only publishing is
                // skipped.
                if (isFromEvent || _identity.IsSignInAnonymous())
                {
                    return;
                }
                // `WorkHoursPerDay` is indexed by `DayOfWeek`, and each of the seven days is
                // copied into its own event field.
                var settings = profile.WorkHoursPerDay;
                var modified = new ProfileCalendarSettingsUpdated(NewId.NextGuid(), profile.ProfileGuid, profile.ProfileGuid, _identity.GetUserId())
                    {
                        MondayWorkHours = settings[DayOfWeek.Monday],
                        TuesdayWorkHours = settings[DayOfWeek.Tuesday],
                        WednesdayWorkHours = settings[DayOfWeek.Wednesday],
                        ThursdayWorkHours = settings[DayOfWeek.Thursday],
                        FridayWorkHours = settings[DayOfWeek.Friday],
                        SaturdayWorkHours = settings[DayOfWeek.Saturday],
                        SundayWorkHours = settings[DayOfWeek.Sunday]
                    };
                var oldSettings = oldProfile.WorkHoursPerDay;
                var undo = new ProfileCalendarSettingsUpdated(NewId.NextGuid(), profile.ProfileGuid, profile.ProfileGuid, _identity.GetUserId())
                    {
                        MondayWorkHours = oldSettings[DayOfWeek.Monday],
                        TuesdayWorkHours = oldSettings[DayOfWeek.Tuesday],
                        WednesdayWorkHours = oldSettings[DayOfWeek.Wednesday],
                        ThursdayWorkHours = oldSettings[DayOfWeek.Thursday],
                        FridayWorkHours = oldSettings[DayOfWeek.Friday],
                        SaturdayWorkHours = oldSettings[DayOfWeek.Saturday],
                        SundayWorkHours = oldSettings[DayOfWeek.Sunday]
                    };
                await _bus.PublishAsync(modified, undo, conn);
            });
            if (connection != null)
            {
                await func(connection);
            }
            else
            {
                await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(func, _analytics);
            }
        }

        /// <summary>
        /// Counts rows per account for every account except the given one, largest count first. For
        /// example, account 7 with 5 rows and account 3 with 2 rows give [(7, 5), (3, 2)].
        /// </summary>
        public async Task<List<(long accountId, int count)>> GetProfilesByUserId(long exceptAccountId)
        {
            return (await dbHelper.GetAsyncDB().QueryAsync<Profile>("SELECT * FROM [profile] WHERE account_id != ?", exceptAccountId))
                .GroupBy(x => x.AccountId)
                .Select(x => (x.Key, x.Count()))
                .Where(x => x.Item2 > 0)
                .OrderByDescending(x => x.Item2)
                .ToList();
        }

        /// <summary>
        /// True when the current account has at least one profile.
        /// </summary>
        public async Task<bool> AnyProfiles()
        {
            var db = dbHelper.GetAsyncDB();
            var query = "SELECT count(1) FROM [profile] WHERE account_id = ?";
            var count = await db.ExecuteScalarAsync<int>(query, _identity.GetUserId());
            return count > 0;
        }

        /// <summary>
        /// Returns true when no profile in the current account has this name, matched with SQL `=`.
        /// </summary>
        public async Task<bool> CheckProfileName(string name)
        {
            var query = "SELECT count(1) FROM [profile] WHERE account_id = ? AND name = ?";
            var db = dbHelper.GetAsyncDB();
            var count = await db.ExecuteScalarAsync<int>(query, _identity.GetUserId(), name);
            return count == 0;
        }
    }
}
