/*
 * Caches whole collections as JSON in the data_cache table, one row per account, selected profile
 * and data type. Set serializes a collection and inserts or updates that row, and Get reads it
 * back. When no profile is selected, both methods use Guid.Empty as the profile, so they still
 * meet on the same row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Models;

namespace WorkingTimer.SharedLogic.Stores
{
    public class DataCacheStore : BaseStore
    {
        private readonly Identity _identity;

        public DataCacheStore(ISQLite sql, Identity identity) : base(sql)
        {
            _identity = identity;
        }

        /// <summary>
        /// Returns the stored list, or an empty list when no row exists, the JSON is null or it
        /// cannot be deserialized. In the last case the broken row is deleted, so the next Set
        /// inserts a fresh one.
        /// </summary>
        public async Task<ICollection<TModel>> Get<TModel>(string collectionType)
        {
            var data = (await dbHelper.GetAsyncDB()
                    .QueryAsync<DataCacheItem>("SELECT * FROM data_cache WHERE account_id = ? AND profile_id = ? AND data_type = ?",
                        _identity.GetUserId(), _identity.SelectedProfile?.ProfileGuid ?? Guid.Empty, collectionType))
                .FirstOrDefault();

            var results = Enumerable.Empty<TModel>().ToList();

            //clear local cache if error occured
            if (data != null)
            {
                try
                {
                    if (JsonConvert.DeserializeObject<List<TModel>>(data.DataJson) is { } items)
                        return items;
                }
                catch
                {
                    await dbHelper.GetAsyncDB().DeleteAsync(data);
                }
            }

            return results;
        }

        /// <summary>
        /// Overwrites the row for the same account, profile and type if one exists, and otherwise
        /// inserts it. LastChange and LastEventId are refreshed on every call.
        /// </summary>
        public async Task Set<TModel>(string collectionType, IEnumerable<TModel> items, Guid? eventId = null)
        {
            var data = new DataCacheItem
            {
                AccountId = _identity.GetUserId(),
                ProfileId = _identity.SelectedProfile?.ProfileGuid ?? Guid.Empty,
                DataJson = JsonConvert.SerializeObject(items.ToList()),
                DataType = collectionType,
                LastChange = DateTimeOffset.Now,
                LastEventId = eventId,
            };

            var id =
                await dbHelper.GetAsyncDB().ExecuteScalarAsync<int>(
                    "SELECT id FROM data_cache WHERE account_id = ? AND profile_id = ? AND data_type = ?",
                    data.AccountId, data.ProfileId, data.DataType);

            // The looked-up id decides the branch: 0 is taken as no existing row, so the item is
            // inserted, while any other id updates that row.
            data.Id = id;

            if (id == 0)
                await dbHelper.GetAsyncDB().InsertAsync(data);
            else
                await dbHelper.GetAsyncDB().UpdateAsync(data);
        }
    }
}
