/*
 * Wraps an arbitrary data string in a domain event for debugging.
 */
using System;

namespace WorkingTimer.Core.Events.Domain
{
    public class DebugDataEvent : DomainEvent
    {
        /// <summary>
        /// Each instance gets a fresh random entity id from Guid.NewGuid.
        /// </summary>
        public DebugDataEvent(long accountId, string data) : base("DebugEvent", accountId, "debug", Guid.NewGuid())
        {
            Data = data;
        }

        public string Data { get; set; }
    }
}
