/*
 * Event for a user account change, typed as a people event.
 */
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace LorneVex.WorkingTimer.Core.Events
{
    public class UserAccountModified : BaseEvent, IPeopleEvent
    {
        public UserAccountModified() { }
    }
}
