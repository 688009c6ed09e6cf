/*
 * Async observable carrying a tuple of a timestamp and a work day id.
 */
using LorneVex.Core.Implementations;

namespace WorkingTimerApp.Core.Observables
{
    public class CountingStateChangedObservable : BaseAsyncObservable<(long timestamp, long workDayId)>
    {
    }
}
