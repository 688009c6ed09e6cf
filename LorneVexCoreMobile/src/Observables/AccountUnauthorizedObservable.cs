using LorneVex.Core.Implementations;

namespace LorneVex.Core.Mobile.Observables
{
    /// <summary>
    /// this event to catch Unauthorized api response.
    /// this may acure when refresh-token or access-token issued.
    /// </summary>
    public class AccountUnauthorizedObservable : BaseAsyncObservable<object>
    {
        /// <summary>
        /// Subscribers are notified when an authorized call comes back with HTTP 401, so the app
        /// can sign the user out again.
        /// </summary>
        public AccountUnauthorizedObservable()
        {
        }
    }
}
