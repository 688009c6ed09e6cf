/*
 * Async observable carrying a tuple of a screen id and untyped extra data.
 */
using LorneVex.Core.Implementations;

namespace WorkingTimerApp.Core.Observables
{
    public class ShowScreenObservable : BaseAsyncObservable<(int screenId, object extraData)>
    {
    }
}
