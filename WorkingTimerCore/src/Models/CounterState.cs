/*
 * Records when a counter started for a profile, built from an event.
 */
using System;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Models
{
    public class CounterState : BaseModel
    {
        public DateTimeOffset? StartTime { get; set; }
        public Guid ProfileId { get; set; }


        public CounterState()
        {
        }

        public CounterState(long accountId, IWtEvent @event)
            : base(accountId, @event)
        {
            // The event's Timestamp is read as Unix milliseconds at offset zero, so 60000 gives
            // one minute after the epoch.
            StartTime = DateTimeOffset.FromUnixTimeMilliseconds(@event.Timestamp);
            ProfileId = @event.ProfileGuid;
        }
    }
}
