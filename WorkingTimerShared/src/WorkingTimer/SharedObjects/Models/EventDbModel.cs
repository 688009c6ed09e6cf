/*
 * SQLite row for a stored event with its type, profile, account, entity, timestamp, JSON text
 * columns for payload and metadata, and flags for local and server sync.
 */
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Models;
using SQLite;

namespace WorkingTimer.SharedObjects.Models
{
    [Table("events")]
    public class EventDbModel : IEventDbModel
    {
        [Column("id"), AutoIncrement, PrimaryKey, NotNull, JsonIgnore]
        public long Id { get; set; }

        [Column("event_type")]
        public string EventType { get; set; }

        [Column("profile_id")]
        public string ProfileGuid { get; set; }

        [Column("account_id"), NotNull]
        public long AccountId { get; set; }

        [Column("event_id")]
        public string EventId { get; set; }

        [Column("entity_id")]
        public string EntityId { get; set; }

        [Column("entity_type")]
        public string EntityType { get; set; }

        [Column("timestamp")]
        public long Timestamp { get; set; }


        /// <summary>
        /// Each read serialises Data anew. Writes parse into an untyped object, so after loading, a
        /// JSON object arrives as a Newtonsoft JObject rather than as its original class.
        /// </summary>
        [Column("data")]
        public string DataJson
        {
            get => JsonConvert.SerializeObject(Data);
            set => Data = JsonConvert.DeserializeObject(value);
        }

        /// <summary>
        /// Text parses as WtMetadata into the Metadata property, so the extra fields survive a
        /// round trip, and null text gives null.
        /// </summary>
        [Column("metadata")]
        public string MetadataJson
        {
            get => JsonConvert.SerializeObject(Metadata);
            set => Metadata = value == null ? null : JsonConvert.DeserializeObject<WtMetadata>(value);
        }

        [Column("is_sync_localy"), NotNull, JsonIgnore]
        public bool IsSyncLocaly { get; set; } = false;

        [Column("is_sync_on_server"), NotNull, JsonIgnore]
        public bool IsSyncOnServer { get; set; } = false;


        [Ignore, JsonIgnore]
        public object Data { get; set; }

        /// <summary>
        /// MetadataJson never fills this property; it is independent of Metadata.
        /// </summary>
        [Ignore, JsonIgnore]
        public WtMetadata WtMetadata { get; set; }

        [Ignore, JsonIgnore]
        public Metadata Metadata { get; set; }
    }

}
