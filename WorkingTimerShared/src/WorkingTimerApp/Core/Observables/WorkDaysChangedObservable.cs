/*
 * Async observable whose notifications each carry a single int value.
 */
using LorneVex.Core.Implementations;
using LorneVex.Core.Interfaces;

namespace WorkingTimerApp.Core.Observables
{
    public class WorkDaysChangedObservable : BaseAsyncObservable<int>
    {
    }
}
