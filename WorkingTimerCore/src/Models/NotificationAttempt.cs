/*
 * Logs a notification attempt to an email address for an account, stamped with UTC now at
 * construction.
 */
using System;

namespace WorkingTimer.Core.Models
{
    public class NotificationAttempt
    {
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
        public int Id { get; set; }
        public long AccountId { get; set; }
        public string Email { get; set; }
    }
}
