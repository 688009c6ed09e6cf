/*
 * Records that an app notification was deleted, and tags itself with both IPeopleEvent and
 * IWtEvent.
 */
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events.App
{
    public class AppNotificationDeleted : BaseEvent, IPeopleEvent, IWtEvent
    {
        public AppNotificationDeleted()
        {
        }

        /// <summary>
        /// Passes the notification id as the entity id, with fixed entity and event type names, to
        /// BaseEvent.
        /// </summary>
        public AppNotificationDeleted(Guid notificationId, long accountId) : base(notificationId, "AppNotification", "AppNotificationDeleted", accountId)
        {
        }
    }
}
