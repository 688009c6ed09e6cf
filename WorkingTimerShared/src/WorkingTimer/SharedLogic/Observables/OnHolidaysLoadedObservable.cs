/*
 * Async observable type whose published values are int numbers.
 */
using LorneVex.Core.Implementations;

namespace WorkingTimer.SharedLogic.Observables
{
    public class OnHolidaysLoadedObservable : BaseAsyncObservable<int>
    {
    }
}
