/*
 * Records that an app notification was read, and tags itself with both IPeopleEvent and IWtEvent.
 */
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events.App
{
    public class AppNotificationRead : BaseEvent, IPeopleEvent, IWtEvent
    {
        public AppNotificationRead()
        {
        }

        public AppNotificationRead(Guid notificationId, long accountId) : base(notificationId, "AppNotification", "AppNotificationRead", accountId)
        {
        }
    }
}
