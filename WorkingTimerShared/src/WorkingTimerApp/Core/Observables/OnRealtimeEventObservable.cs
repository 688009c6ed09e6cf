/*
 * Async observable whose notifications each carry a single IEvent instance.
 */
using LorneVex.Core.Implementations;
using LorneVex.Core.Interfaces;

namespace WorkingTimerApp.Core.Observables
{
    public class OnRealtimeEventObservable : BaseAsyncObservable<IEvent>
    {
    }
}
