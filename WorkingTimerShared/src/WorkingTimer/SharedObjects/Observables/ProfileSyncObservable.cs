/*
 * Async observable type that also publishes single Profile instances.
 */
using WorkingTimer.SharedObjects.Models;
using LorneVex.Core.Implementations;

namespace WorkingTimer.SharedObjects.Observables
{
    public class ProfileSyncObservable : BaseAsyncObservable<Profile>
    {

    }
}
