namespace LorneVex.Core.Interfaces
{
    /// <summary>
    /// Marks an event raised by the domain rather than by a user's change.
    /// </summary>
    public interface IDomainEvent : IEvent
    {
    }
}
