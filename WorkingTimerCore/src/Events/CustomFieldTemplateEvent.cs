/*
 * Base custom-field-template event that implements IWtEvent directly and mirrors CustomFieldEvent
 * property by property, with EntityId holding the template id.
 */
using System;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class CustomFieldTemplateEvent : IWtEvent
    {
        /// <summary>
        /// Captured at construction as UTC Unix milliseconds; a deserialization that sets the
        /// property replaces it.
        /// </summary>
        public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public CustomFieldTemplateEvent() { }

        public CustomFieldTemplateEvent(Guid eventId, string eventType, Guid customFieldTemplateId, long accountId)
        {
            EventId = eventId;
            EventType = eventType;
            EntityType = "CustomField";
            EntityId = customFieldTemplateId;
            AccountId = accountId;
        }

        public long Id { get; set; }
        public Guid ProfileGuid { get; set; }
        /// <summary>
        /// Always 1, because there is no setter.
        /// </summary>
        public int Version => 1;
        public string EventType { get; set; }
        public Guid EventId { get; set; }
        public Guid EntityId { get; set; }
        public string EntityType { get; set; }
        public long AccountId { get; set; }
    }
}
