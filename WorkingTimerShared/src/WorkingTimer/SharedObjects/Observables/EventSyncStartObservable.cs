/*
 * Async observable type whose published values are untyped objects.
 */
using LorneVex.Core.Implementations;

namespace WorkingTimer.SharedObjects.Observables
{
    public class EventSyncStartObservable : BaseAsyncObservable<object>
    {
    }
}
