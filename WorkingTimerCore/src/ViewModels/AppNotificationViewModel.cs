/*
 * Shapes a notification for display: title, message, parameters, source entity and event,
 * timestamp, read state, and actions that each have a name and data.
 */
using System;
using System.Collections.Generic;

namespace WorkingTimer.Core.ViewModels
{
    public class AppNotificationViewModel
    {
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Parameters starts as an empty dictionary, while Actions and each action's Data stay null
        /// until they are set.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();

        public Guid EntityId { get; set; }

        public Guid? EventId { get; set; }
        public string SourceEventType { get; set; }
        public long Timestamp { get; set; }

        public bool IsRead { get; set; }
        public NotificationActionViewModel[] Actions { get; set; }
    }
    public class NotificationActionViewModel
    {
        public string Name { get; set; }
        public Dictionary<string, string> Data { get; set; }
    }
}
