/*
 * Event subtype adding an optional profile id plus raw data and metadata strings.
 */
using LorneVex.Core.Models;
using System;

namespace WorkingTimerApp.Core.Models
{
    public class ServerEvent : Event
    {
        public Guid? ProfileId { get; set; }
        public string Data { get; set; }
        public string Metadata { get; set; }
    }
}
