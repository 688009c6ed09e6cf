/*
 * Async observable type whose published values are int numbers.
 */
using LorneVex.Core.Implementations;

namespace WorkingTimer.SharedObjects.Observables
{
    public class OnBackupObservable : BaseAsyncObservable<int>
    {
    }
}
