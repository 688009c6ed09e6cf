/*
 * Async observable type publishing arrays of Profile instances at once.
 */
using WorkingTimer.SharedObjects.Models;
using LorneVex.Core.Implementations;

namespace WorkingTimer.SharedObjects.Observables
{
    public class ProfilesLoadedObservable : BaseAsyncObservable<Profile[]>
    {

    }
}
