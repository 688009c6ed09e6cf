/*
 * Customer deletion event with no payload beyond the base identifiers; the caller supplies the
 * event type string.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CustomerDeleted : CustomerEvent
    {
        public CustomerDeleted()
        {
            
        }

        public CustomerDeleted(Guid eventId, string eventType, Guid id, long accountId) 
            : base(eventId, eventType, id, accountId)
        {
        }
    }
    
}
