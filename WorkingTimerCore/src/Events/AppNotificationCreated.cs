/*
 * Event record for a created app notification, holding the sender, the recipient, the source event
 * type and the parameters as a JSON string.
 */
using System;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Events
{
    public class AppNotificationCreated : BaseEvent, IPeopleEvent, IWtEvent
    {
        public AppNotificationCreated() { }

        /// <summary>
        /// Hands the notification id, the literal "AppNotification", the class name and the account
        /// id to the BaseEvent constructor.
        /// </summary>
        public AppNotificationCreated(Guid notificationId, long accountId) :
            base(notificationId, "AppNotification", nameof(AppNotificationCreated), accountId) { }

        public long SenderId { get; set; }

        public string SenderName { get; set; }

        public string RecipinetEmail { get; set; }

        public long RecipinetId { get; set; }

        public string SourceEventType { get; set; }

        public string ParametersJson { get; set; }
    }
}
