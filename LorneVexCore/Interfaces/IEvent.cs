using System;

namespace LorneVex.Core.Interfaces
{
    /// <summary>
    /// The envelope every event carries; the bus copies these fields into the stored event row.
    /// </summary>
    public interface IEvent
    {
        Guid EventId { get; set; }
        string EventType { get; set; }
        Guid EntityId { get; set; }
        string EntityType { get; set; }
        long AccountId { get; set; }
        long Timestamp { get; set; }
    }
}
