/*
 * Base tag event that implements IWtEvent directly, with its own identity, account and timestamp
 * properties and EntityType "Tag".
 */
using System;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class TagEvent : IWtEvent
    {
        /// <summary>
        /// The current UTC time in Unix milliseconds, set on construction; a deserializer that
        /// assigns it replaces this value.
        /// </summary>
        public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public TagEvent() { }

        public TagEvent(Guid eventId, string eventType, Guid tagId, long accountId)
        {
            EventId = eventId;
            EventType = eventType;
            EntityType = "Tag";
            EntityId = tagId;
            AccountId = accountId;
        }

        public long Id { get; set; }
        public Guid ProfileGuid { get; set; }
        /// <summary>
        /// Fixed at 1, with no setter.
        /// </summary>
        public int Version => 1;
        public string EventType { get; set; }
        public Guid EventId { get; set; }
        public Guid EntityId { get; set; }
        public string EntityType { get; set; }
        public long AccountId { get; set; }
    }
}
