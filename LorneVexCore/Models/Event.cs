/*
 * Abstract base holding the envelope fields; only Timestamp has a default, the creation time in
 * Unix milliseconds, and the rest stay unset.
 */
using System;
using LorneVex.Core.Interfaces;

namespace LorneVex.Core.Models
{
    /// <summary>
    /// A plain event envelope.
    /// </summary>
    public abstract class Event : IEvent
    {
        public Guid EventId { get; set; }
        public string EventType { get; set; }
        public Guid EntityId { get; set; }
        public string EntityType { get; set; }
        public long AccountId { get; set; }
        public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
