/*
 * Shared base for application events, holding the event identity, entity, account and profile
 * fields, plus a creation timestamp and a schema version.
 */
using System;
using MassTransit;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Events.Generic
{
    public abstract partial class BaseEvent : IEvent
    {
        /// <summary>
        /// Set when the object is constructed, as Unix milliseconds in UTC, so an object built by
        /// deserialization keeps this value only until the setter replaces it.
        /// </summary>
        public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public Guid ProfileGuid { get; set; } = Guid.Empty;

        public BaseEvent()
        {

        }

        /// <summary>
        /// Defaults to 1, and subclasses override it when their payload shape changes, as the
        /// work-day events do with 2.
        /// </summary>
        public virtual int Version => 1;


        public long Id { get; set; }

        public string EventType { get; set; }

        public Guid EventId { get; set; }

        public Guid EntityId { get; set; }

        public string EntityType { get; set; }

        public long AccountId { get; set; }

        /// <summary>
        /// An alias that reads and writes the same storage as ProfileGuid.
        /// </summary>
        public Guid ParentEntityId
        {
            set => ProfileGuid = value;
            get => ProfileGuid;
        }
    }
}
