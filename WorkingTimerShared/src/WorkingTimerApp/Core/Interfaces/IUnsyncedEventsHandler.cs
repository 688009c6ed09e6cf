/*
 * Declares two asynchronous operations: handling unsynced events and loading them.
 */
using System.Threading.Tasks;

namespace WorkingTimerApp.Core.Interfaces
{
    public interface IUnsyncedEventsHandler
    {
        Task HandleUnsyncedEvents();
        Task LoadUnsyncedEvents();
    }
}
