/*
 * Subscription lifecycle states with explicit numbers; FreeTrial is zero, the default value.
 */
namespace WorkingTimer.Core.Enums
{
    public enum SubscriptionState
    {
        FreeTrial = 0,
        Ok = 1,
        Suspended = 2,
        UnPaid = 3,
        Pending = 4,
        Cancelled = 5,
        Unknown = 6
    }
}
