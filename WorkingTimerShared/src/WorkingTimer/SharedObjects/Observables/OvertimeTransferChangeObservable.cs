/*
 * Async observable type whose published values are long numbers.
 */
using LorneVex.Core.Implementations;

namespace WorkingTimer.SharedObjects.Observables
{
    public class OvertimeTransferChangeObservable : BaseAsyncObservable<long>
    {
    }
}
