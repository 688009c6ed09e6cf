/*
 * Names a notification action and carries its string key-value data.
 */
using System.Collections.Generic;

namespace WorkingTimer.Core.Models
{
    public class AppNotificationAction
    {
        public string Name { get; set; }
        public Dictionary<string, string> Data { get; set; }
    }
}
