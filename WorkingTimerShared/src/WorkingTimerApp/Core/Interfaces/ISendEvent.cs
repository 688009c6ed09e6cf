/*
 * Declares one asynchronous attempt to send unsynced events that yields a bool.
 */
namespace WorkingTimerApp.Core.Interfaces
{
    using System.Threading.Tasks;

    public interface ISendEvent
    {
        Task<bool> TrySendUnsynecEventsAsync();
    }
}
