/*
 * Settings for a what's-new notice: an enabled flag, a URL and a version number.
 */
using System;

namespace WorkingTimerApp.Core.Models
{
    public class WhatsNew
    {
        public bool IsEnabled { get; set; }
        public string Url { get; set; }
        public int Version { get; set; }
    }
}
