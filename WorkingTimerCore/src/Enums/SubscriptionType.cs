/*
 * Subscription tiers in declared order: Free is zero, the default value.
 */
namespace WorkingTimer.Core.Enums
{
    public enum SubscriptionType
    {
        Free,
        Standard,
        Enterprise
    }
}
