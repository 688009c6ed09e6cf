/*
 * Domain event that carries a user's feedback email, content and app information.
 */
using System;

namespace WorkingTimer.Core.Events.Domain
{
    public class FeedbackCreated : DomainEvent
    {
        /// <summary>
        /// The entity id is Guid.Empty, so every feedback event shares the same entity id.
        /// </summary>
        public FeedbackCreated(long accountId) : base("FeedbackCreated", accountId, "Feedback", Guid.Empty)
        {
            
        }

        public string Email { get; set; }

        public string Content { get; set; }

        public string AppInfo { get; set; }
    }
}
