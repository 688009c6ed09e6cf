/*
 * Customer rename event carrying the new Name; the caller supplies both the event id and the event
 * type string.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CustomerNameModified : CustomerEvent
    {
        public CustomerNameModified()
        {
            
        }

        public CustomerNameModified(Guid eventId, string eventType, Guid id, long accountId) 
            : base(eventId, eventType, id, accountId)
        {
            
        }
        
        public string Name { get; set; }
    }

}
