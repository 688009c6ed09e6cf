/*
 * Async observable type whose published values are bool flags.
 */
using LorneVex.Core.Implementations;

namespace WorkingTimer.SharedObjects.Observables
{
    public class EventSyncDoneObservable : BaseAsyncObservable<bool>
    {
    }
}
