/*
 * sqlite-net row that caches a JSON payload per account and profile, tagged with a data type
 * string and an optional last event id. LastChange is kept only through the Timestamp column.
 */
using System;
using SQLite;

namespace WorkingTimerApp.Core.Models
{
    [Table(DbNames.TABLE_DATA_CACHE)]
    public class DataCacheItem
    {
        [Column(DbNames.DataCache.id)]
        [PrimaryKey]
        [AutoIncrement]
        [NotNull]
        public long Id { get; set; }

        [Column(DbNames.DataCache.account_id)]
        [NotNull]
        public long AccountId { get; set; }

        [Column(DbNames.DataCache.profile_id)]
        [NotNull]
        public Guid ProfileId { get; set; } = Guid.Empty;

        [Column(DbNames.DataCache.last_event_id)]
        public Guid? LastEventId { get; set; }

        /// <summary>
        /// Unix milliseconds of LastChange. LastChange has no initializer, so an item that never
        /// sets it stores the timestamp of DateTimeOffset.MinValue, a large negative number.
        /// </summary>
        [Column(DbNames.DataCache.timestamp)]
        [NotNull]
        public long Timestamp { get => LastChange.ToUnixTimeMilliseconds(); set => LastChange = DateTimeOffset.FromUnixTimeMilliseconds(value); }

        [Column(DbNames.DataCache.data_type)]
        [NotNull]
        public string DataType { get; set; }

        [Column(DbNames.DataCache.data)]
        [NotNull]
        public string DataJson { get; set; }

        [Ignore]
        public DateTimeOffset LastChange { get; set; }
    }
}
