/*
 * Async observable whose notifications each carry a single int value.
 */
using LorneVex.Core.Implementations;

namespace WorkingTimerApp.Core.Observables
{
    public class OnDataRestoreObservable : BaseAsyncObservable<int>
    {
    }
}
