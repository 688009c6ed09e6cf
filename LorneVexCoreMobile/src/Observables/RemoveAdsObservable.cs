using LorneVex.Core.Implementations;

namespace LorneVex.Core.Mobile.Observables
{
    /// <summary>
    /// Take action when remove-ads
    /// </summary>
    public class RemoveAdsObservable : BaseAsyncObservable<bool>
    {
        /// <summary>
        /// The bool payload carries the new remove-ads state to subscribers.
        /// </summary>
        public RemoveAdsObservable()
        {
        }
    }
}
