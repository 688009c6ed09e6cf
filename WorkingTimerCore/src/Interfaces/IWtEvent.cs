/*
 * Event contract adding a profile Guid, settable long id, and read-only version.
 */
using System;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Interfaces
{
    public interface IWtEvent : IEvent
    {
        Guid ProfileGuid { get; set; }
        long Id { get; set; }
        int Version { get; }
    }
}
