/*
 * Subscription consent states for notifications, with Unknown as the zero default value.
 */
namespace WorkingTimer.Core.Enums
{
public enum NotificationSubscriptionState
    {
        Unknown,
        Allowed,
        Disallowed,
    }
}
