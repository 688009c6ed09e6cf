using LorneVex.Core.Implementations;

namespace WorkingTimerApp.Core.Observables
{
    /// <summary>
    /// Raised with the number of unsynced events once they are loaded from the event store.
    /// </summary>
    public class NewUnsyncedEventsObservable : BaseAsyncObservable<int>
    {
    }
}
