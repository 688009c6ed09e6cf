/*
 * Records an account's notification subscription for an email address, with its state and a
 * creation time that defaults to UTC now.
 */
using System;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Models
{
    public class NotificationSubscription
    {
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
        public int Id { get; set; }
        public long AccountId { get; set; }
        public string Email { get; set; }
        public NotificationSubscriptionState State { get; set; }
    }
}
