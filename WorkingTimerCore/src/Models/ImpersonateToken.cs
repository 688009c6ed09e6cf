/*
 * Holds an impersonation handle Guid for an account, with a creation time that defaults to UTC
 * now.
 */
using System;

namespace WorkingTimer.Core.Models
{
    public class ImpersonateToken
    {
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
        public int Id { get; set; }
        public long AccountId { get; set; }
        public Guid Handle { get; set; }
    }

}
