/*
 * Base for entities built from events, holding the shared account, entity and last-message
 * identifiers and an update time that defaults to UTC now at construction.
 */
using System;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Models
{
    public class BaseModel : IEntity
    {
        public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
        public int Id { get; set; }
        public long AccountId { get; set; }
        public Guid EntityId { get; set; } = Guid.Empty;
        public Guid LastMessageId { get; set; } = Guid.Empty;

        public BaseModel() { }

        public BaseModel(long accountId, IWtEvent @event)
        {
            AccountId = accountId;
            LastMessageId = @event.EventId;
            EntityId = @event.EntityId;
        }
    }
}
