/*
 * Event contract adding a settable long id and read-only version.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Interfaces
{
    public interface IPeopleEvent : IEvent
    {
        long Id { get; set; }
        int Version { get; }
    }
}
