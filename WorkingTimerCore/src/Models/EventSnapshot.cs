/*
 * Stores a snapshot of SnapshotData for an account, and DataJson converts it to and from JSON with
 * Newtonsoft.
 */
using Newtonsoft.Json;
using System;

namespace WorkingTimer.Core.Models
{
    public class EventSnapshot
    {
        public int Id { get; set; }
        public long AccountId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public Guid LastEventId { get; set; }
        public SnapshotData Data { get; set; }
        public string DataJson
        {
            // Each read serializes Data again, so the string matches its current state; a write
            // replaces Data with a newly deserialized object.
            get => JsonConvert.SerializeObject(Data);
            set => Data = JsonConvert.DeserializeObject<SnapshotData>(value);
        }
    }
}
