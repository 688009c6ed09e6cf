/*
 * Subscription kinds, whose first three ordinals equal the values 0, 1 and 2 used by Identity's
 * SUBSCRIPTION constants.
 */
namespace WorkingTimer.SharedObjects.Enums
{
    public enum SubscriptionType
    {
        Free,
        Standard,
        Enterprise,
        GooglePlay,
    }
}
