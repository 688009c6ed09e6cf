/*
 * sqlite-net row for the inverse events table, holding an event type, id and timestamp per
 * account, with its payload kept as JSON text.
 */
using Newtonsoft.Json;
using SQLite;

namespace WorkingTimerApp.Core.Models
{
    [Table(DbNames.TABLE_INVERSE_EVENTS)]
    public class InverseEventDbModel
    {
        [Column(DbNames.InverseEvents.id)]
        [PrimaryKey]
        [AutoIncrement]
        [NotNull]
        public long Id { get; set; }
        [Column(DbNames.InverseEvents.event_type)]
        public string EventType { get; set; }
        [Column(DbNames.InverseEvents.account_id)]
        [NotNull]
        public long AccountId { get; set; }
        [Column(DbNames.InverseEvents.event_id)]
        public string EventId { get; set; }
        [Column(DbNames.InverseEvents.timestamp)]
        public long Timestamp { get; set; }
        /// <summary>
        /// Serializes Data on every read. The setter deserializes without a target type, so
        /// Newtonsoft.Json hands back JObject, JArray or JValue rather than the original type.
        /// </summary>
        [Column(DbNames.InverseEvents.data)]
        public string DataJson { get => JsonConvert.SerializeObject(Data); set => Data = JsonConvert.DeserializeObject(value); }
        [Ignore]
        public object Data { get; set; }
    }
}
