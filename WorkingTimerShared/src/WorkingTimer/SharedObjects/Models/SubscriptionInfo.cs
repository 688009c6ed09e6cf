/*
 * Plain holder of subscription state: validity, product and purchase identifiers, an expiry time
 * and a type. Empty builds a fresh default instance on every call.
 */
using System;
using WorkingTimer.SharedObjects.Enums;

namespace WorkingTimer.SharedObjects.Models
{
    public class SubscriptionInfo
    {
        public bool IsOk { get; set; } = false;
        public string ProductId { get; set; }
        /// <summary>
        /// Defaults to the construction moment in Unix milliseconds, so a new instance is valid
        /// only until the time it was created.
        /// </summary>
        public long ValidUntil { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public SubscriptionType Type { get; set; } = SubscriptionType.Standard;
        public string TransactionId { get; set; }
        public string PurchaseToken { get; set; }
        public Guid AnonymToken { get; set; }
        public string ItemName { get; set; }
        public static SubscriptionInfo Empty => new SubscriptionInfo();
    }
}
