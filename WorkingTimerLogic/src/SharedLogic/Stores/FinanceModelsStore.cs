/*
 * Keeps one finance model per profile in [finance_models]. Each model holds Holiday, OverTime,
 * Regular, weekend and shift fields, and every change is also published on the bus.
 * SetFinanceModel fills in the profile guid and reuses the Id of the profile's existing row, so
 * saving again becomes an update. It then inserts or updates, either in a transaction or on the
 * caller's connection. Each published change goes with a second event built to reverse it, and
 * nothing is published for changes marked isFromEvent or for anonymous sign-ins. SyncOldData
 * publishes a modified event for every stored model of the profiles that have a guid.
 */
using MassTransit;
using LorneVex.Core.Mobile.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.Core.Events;
using LorneVex.Core.Interfaces;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedLogic.Extensions;

namespace WorkingTimer.SharedLogic.Stores
{
    public class FinanceModelsStore : BaseStore, IFinanceModelsStore
    {
        private readonly IProfileStore _profileStore;
        private readonly IAnalytics _analytics;
        private readonly IBus _bus;
        private readonly Identity _identity;

        public FinanceModelsStore(ISQLite sqlite, Identity identity, IProfileStore profileStore, IAnalytics analytics, IBus bus) : base(sqlite)
        {
            _analytics = analytics;
            _bus = bus;
            _identity = identity;
            _profileStore = profileStore;
        }

        /// <summary>
        /// Returns the model's Id, or 0 when the model is null or has neither a ProfileId nor a
        /// ProfileGuid. A rejected model is reported to analytics.
        /// </summary>
        public async Task<long> SetFinanceModel(FinanceModel model, bool isForce = false, bool isFromEvent = false, SQLiteConnection connection = null)
        {
            if (model == null || (model.ProfileId <= 0 && model.ProfileGuid == Guid.Empty))
            {
                _analytics.TrackBackendEvent("Data fail", "Unable to save null finance model");
                return 0;
            }

            Func<SQLiteConnection, Task> onInstert;
            Func<SQLiteConnection, Task> onUpdate;

            // Fills a missing guid from the profile row. ProfileId is always positive here,
            // because the earlier check rejects models that lack both an id and a guid.
            if (model.ProfileGuid == Guid.Empty)
            {
                var profile = await _profileStore.GetProfile(model.ProfileId);
                model.ProfileGuid = profile.ProfileGuid;
            }

            // Only the first row for the profile is used. Copying its Id onto the model sends the
            // save down the update path unless isForce is set.
            var oldDbModelItems = await GetModelsByProfile(model.ProfileId);
            var oldDbModelForSameProfile = oldDbModelItems.FirstOrDefault();
            if (oldDbModelForSameProfile != null)
            {
                model.Id = oldDbModelForSameProfile.Id;
            }

            var accountId = _identity.GetUserId();
            // Decided once, before either lambda runs, so the insert path and the update path
            // share the same rule.
            bool canPublishEvents = !isFromEvent && !_identity.IsSignInAnonymous();

            onInstert = async (conn) =>
            {
                // Publishes only when the insert affected a row. The created event goes together
                // with a FinanceModelDeleted for the same profile guid, and both are passed the
                // same connection.
                if (conn.Insert(model) > 0 && canPublishEvents)
                {
                    var deleteEvent = new FinanceModelDeleted(NewId.NextGuid(), model.ProfileGuid, accountId);
                    var createEvent = GetCreatedEvent(model);

                    await _bus.PublishAsync(createEvent, deleteEvent, conn);
                }
            };

            onUpdate = async (conn) =>
            {
                // The undo event is built from the old row before Update runs, so it carries the
                // previous values under the new model's profile guid. Publishing requires exactly
                // one updated row.
                var undoEvent = GetModifiedEvent(oldDbModelForSameProfile, model.ProfileGuid);
                if (conn.Update(model) == 1 && canPublishEvents)
                {
                    var editEvent = GetModifiedEvent(model);

                    await _bus.PublishAsync(editEvent, undoEvent, conn);
                }
            };

            // isForce takes the insert path even when an existing row's Id was copied onto the
            // model.
            if (model.Id <= 0 || isForce)
            {
                if (connection == null)
                {
                    // Without a caller connection the insert runs through
                    // RunInTransactionWithWaiting; otherwise it runs directly on the caller's
                    // connection.
                    await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(onInstert, _analytics);
                }
                else
                {
                    await onInstert(connection);
                }
            }
            else
            {
                try
                {
                    if (connection == null)
                    {
                        await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(onUpdate, _analytics);
                    }
                    else
                    {
                        await onUpdate(connection);
                    }
                }
                catch (Exception ex)
                {
                    // Update failures are reported to analytics and swallowed, so the method still
                    // returns model.Id. Insert failures propagate to the caller.
                    _analytics.TrackException(ex);
                }
            }

            return model.Id;
        }

        public async Task DeleteAllModels(SQLiteConnection connection = null)
        {
            // Covers every profile owned by the current account, found through the profile table.
            // The user id is written into the SQL text rather than bound.
            var sql = $"profile_id IN (SELECT id FROM profile WHERE account_id = {_identity.GetUserId()})";
            sql = "DELETE FROM [finance_models] WHERE " + sql;
            if (connection == null)
                await dbHelper.GetAsyncDB().ExecuteAsync(sql);
            else
                connection.Execute(sql);
        }

        /// <summary>
        /// Returns all rows for the profile id, although SetFinanceModel uses only the first.
        /// </summary>
        public async Task<List<FinanceModel>> GetModelsByProfile(long profileId)
        {
            return await dbHelper.GetAsyncDB().QueryAsync<FinanceModel>("SELECT * FROM [finance_models] WHERE profile_id = ?", profileId);
        }

        public async Task<List<FinanceModel>> GetAllModels()
        {
            var asyncConn = dbHelper.GetAsyncDB();
            // Profile ids come from the in-memory Identity.Profiles, not from the database, and a
            // null Profiles gives an empty list.
            var ids = _identity.Profiles?.Select(p => p.Id).ToList()
                ?? new List<long>();

            // Builds one ? per id, so ids 4 and 9 give IN (?,?).
            var sqlParams = string.Join(",", ids.Select(x => "?"));
            return await asyncConn.QueryAsync<FinanceModel>($"SELECT * FROM [finance_models] WHERE profile_id IN ({sqlParams})", ids.Cast<object>().ToArray());
        }

        public async Task SyncOldData()
        {
            // Profiles without a guid are dropped, so every key in the dictionary maps to a real
            // guid.
            var profiles = (await _profileStore.GetAllProfiles(true)).Where(p => p.ProfileGuid != Guid.Empty);
            var profileGuids = profiles.ToDictionary(p => p.Id, p => p.ProfileGuid);

            var orStrings = string.Join(" OR ", profiles.Select(x => $"profile_id = {x.Id}"));
            // With no eligible profiles the OR string is empty, and the method returns before
            // querying. Profiles 3 and 7 give WHERE profile_id = 3 OR profile_id = 7.
            if (string.IsNullOrEmpty(orStrings))
                return;
            var sql = "SELECT * FROM [finance_models] WHERE " + orStrings;
            var datas = await dbHelper.GetAsyncDB().QueryAsync<FinanceModel>(sql);

            foreach (var financeData in datas)
            {
                // Every returned row has a profile_id taken from the dictionary keys, so the
                // indexer always finds it.
                var modifyEvent = GetModifiedEvent(financeData, profileGuids[financeData.ProfileId]);
                await _bus.PublishAsync(modifyEvent, modifyEvent);
            }
        }

        /// <summary>
        /// When profileGuid is null, the selected profile's guid is used. Both builders take a
        /// fresh id from NewId and the current user id, and copy the same eight fields.
        /// </summary>
        private FinanceModelModified GetModifiedEvent(FinanceModel model, Guid? profileGuid = null)
        {
            return new FinanceModelModified(NewId.NextGuid(), profileGuid ?? _identity.SelectedProfile.ProfileGuid, _identity.GetUserId())
            {
                Holiday = model.Holiday,
                OverTime = model.OverTime,
                Regular = model.Regular,
                Saturday = model.Saturday,
                ShiftAfternoon = model.ShiftAfternoon,
                ShiftNight = model.ShiftNight,
                Sunday = model.Sunday,
                UseShifts = model.UseShifts
            };
        }

        /// <summary>
        /// Unlike GetModifiedEvent, this always uses the model's own ProfileGuid.
        /// </summary>
        private FinanceModelCreated GetCreatedEvent(FinanceModel model)
        {
            return new FinanceModelCreated(NewId.NextGuid(), model.ProfileGuid, _identity.GetUserId())
            {
                Holiday = model.Holiday,
                OverTime = model.OverTime,
                Regular = model.Regular,
                Saturday = model.Saturday,
                ShiftAfternoon = model.ShiftAfternoon,
                ShiftNight = model.ShiftNight,
                Sunday = model.Sunday,
                UseShifts = model.UseShifts
            };
        }
    }
}
