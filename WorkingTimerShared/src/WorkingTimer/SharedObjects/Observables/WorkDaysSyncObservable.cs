/*
 * Async observable type publishing a whole collection of WorkDay objects at a time.
 */
using System.Collections.Generic;
using WorkingTimer.SharedObjects.Models;
using LorneVex.Core.Implementations;

namespace WorkingTimer.SharedObjects.Observables
{
    public class WorkDaysSyncObservable : BaseAsyncObservable<IEnumerable<WorkDay>>
    {
    }
}
