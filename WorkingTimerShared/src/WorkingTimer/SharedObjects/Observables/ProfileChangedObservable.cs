/*
 * Async observable type publishing one Profile instance at a time.
 */
using LorneVex.Core.Implementations;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Observables
{
    public class ProfileChangedObservable : BaseAsyncObservable<Profile>
    {

    }
}
