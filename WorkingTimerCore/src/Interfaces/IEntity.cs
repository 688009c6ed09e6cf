/*
 * Contract for objects identified by a settable Guid entity id.
 */
using System;

namespace WorkingTimer.Core.Interfaces
{
    public interface IEntity
    {
        Guid EntityId { get; set; }
    }
}
