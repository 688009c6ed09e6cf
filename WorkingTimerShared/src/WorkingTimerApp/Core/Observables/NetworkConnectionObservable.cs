/*
 * Async observable whose notifications each carry a single bool value.
 */
using LorneVex.Core.Implementations;

namespace WorkingTimerApp.Core.Observables
{
    public class NetworkConnectionObservable : BaseAsyncObservable<bool>
    {
    }
}
