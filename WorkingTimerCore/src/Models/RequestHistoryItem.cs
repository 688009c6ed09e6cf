/*
 * One step in a request's history: the state it reached, the time, and a comment.
 */
using System;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Models
{
    public class RequestHistoryItem
    {
        public WorkRequestState State { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public string Comment { get; set; }
    }
}
