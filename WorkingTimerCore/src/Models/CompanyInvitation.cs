/*
 * Stores an invitation to a company sent to an email address, with its sender, a hash string and
 * the id of the event behind it.
 */
using System;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.Core.Models
{
    public class CompanyInvitation : INotificationSourceEvent
    {
        public int Id { get; set; }
        public long AccountId { get; set; }
        public Guid EventId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public string Hash { get; set; }
        public Guid CompanyId { get; set; }
        public string Email { get; set; }
        public string Sender { get; set; }
    }
}
