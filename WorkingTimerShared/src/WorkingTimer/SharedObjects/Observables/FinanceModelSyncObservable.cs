/*
 * Async observable type publishing one FinanceModel instance at a time.
 */
using LorneVex.Core.Implementations;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Observables
{
    public class FinanceModelSyncObservable : BaseAsyncObservable<FinanceModel>
    {
    }
}
