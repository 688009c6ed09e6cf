/*
 * Query for one page of app notifications, starting at page 1, with an optional last event id.
 */
using LorneVex.Core.Interfaces;
using System;

namespace WorkingTimer.Core.Queries
{
    public class AppNotificationsQuery : IQuery
    {
        public Guid? LastEventId { get; set; }
        public int Page { get; set; } = 1;
    }
}
