/*
 * States a purchase can be in, stored in PaymentEvent.State; ordinals run from 0 (Purchased) to 9
 * (Unknown).
 */
namespace WorkingTimer.SharedObjects.Events
{
    public enum WTPurchaseState
    {
        Purchased,
        Canceled,
        Refunded,
        Purchasing,
        Failed,
        Restored,
        Deferred,
        FreeTrial,
        PaymentPending,
        Unknown,
    }
}
