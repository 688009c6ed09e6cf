/*
 * Tracks an account's subscription: its type and state, an optional expiry and update time, and
 * purchase details from the store, including an optional anonymous token.
 */
using System;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Models
{
    public class SubscriptionInfo
    {
        /// <summary>
        /// Three subscription product names, held once for the whole type.
        /// </summary>
        public static readonly string[] PRODUCT_NAMES = new string[] { "remove_ads_sub", "remove_ads_sub_3m", "remove_ads_sub_6m" };

        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
        public int Id { get; set; }
        public long AccountId { get; set; }
        public SubscriptionType Type { get; set; }
        public SubscriptionState State { get; set; }
        public DateTimeOffset? ValidUntil { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public string GooglePayToken { get; set; }
        public Guid? AnonymToken { get; set; }
        public string ItemName { get; set; }
        public string GooglePurchase { get; set; }
    }
}
