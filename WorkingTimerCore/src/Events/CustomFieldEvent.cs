/*
 * Base custom-field event that implements IWtEvent itself instead of deriving from BaseEvent, so
 * it declares its own identity and timestamp properties.
 */
using System;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class CustomFieldEvent : IWtEvent
    {
        /// <summary>
        /// Set to the current UTC time in Unix milliseconds on every construction, including the
        /// parameterless one; a deserializer that assigns the property replaces it.
        /// </summary>
        public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public CustomFieldEvent() { }

        public CustomFieldEvent(Guid eventId, string eventType, Guid customFieldId, long accountId)
        {
            EventId = eventId;
            EventType = eventType;
            EntityType = "CustomField";
            EntityId = customFieldId;
            AccountId = accountId;
        }

        public long Id { get; set; }
        public Guid ProfileGuid { get; set; }
        /// <summary>
        /// Expression-bodied, so it is always 1 and cannot be set.
        /// </summary>
        public int Version => 1;
        public string EventType { get; set; }
        public Guid EventId { get; set; }
        public Guid EntityId { get; set; }
        public string EntityType { get; set; }
        public long AccountId { get; set; }
    }
}
