/*
 * Holds an access key, a Guid tied to an account, with an expiry time and a creation time that
 * defaults to UTC now.
 */
using System;

namespace WorkingTimer.Core.Models
{
    public class AccessKey
    {
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
        public int Id { get; set; }
        public long AccountId { get; set; }
        public Guid Key { get; set; }
        public DateTimeOffset ValidUntil { get; set; }
    }
}
