/*
 * Contract for events that carry a settable sender string.
 */
namespace WorkingTimer.Core.Interfaces
{
    public interface INotificationSourceEvent
    {
        string Sender { get; set; }
    }
}
