/*
 * Customer creation event that adds a Name; the event type string is whatever the caller passes,
 * not a fixed literal.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CustomerCreated : CustomerEvent
    {
        public CustomerCreated()
        {
            
        }

        public CustomerCreated(Guid eventId, string eventType, Guid id, long accountId) 
            : base(eventId, eventType, id, accountId)
        {
            
        }
        
        public string Name { get; set; }
    }
    
}
