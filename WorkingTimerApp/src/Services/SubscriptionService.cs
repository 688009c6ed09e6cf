using System;
using System.Threading.Tasks;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.App.Implementations;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.App.Services
{
    /// <summary>
    /// The ad-free subscription as the server knows it, kept in the preferences that Payments
    /// writes after a purchase and the activity reads.
    /// </summary>
    public class SubscriptionService
    {
        private const string PREF_PRODUCT_ID = "subscription-product-id";
        private const string PREF_VALID_UNTIL = "subscription-api-valid";
        private const string PREF_ANONYM_TOKEN = "subscriptionAnonymToken";

        private readonly SubscriptionApiGate _apiGate;
        private readonly IPreferenceStore _prefs;
        private readonly Identity _identity;
        private readonly SubscriptionObservable _subscriptionObs;
        private readonly Payments _payments;

        public SubscriptionService(SubscriptionApiGate apiGate, IPreferenceStore prefs, Identity identity,
            SubscriptionObservable subscriptionObs, Payments payments)
        {
            _apiGate = apiGate;
            _prefs = prefs;
            _identity = identity;
            _subscriptionObs = subscriptionObs;
            _payments = payments;
        }

        /// <summary>
        /// Asks the server for the subscription and keeps its answer; without an answer the kept
        /// one stays. Returns the product id (empty when there is none) and its end in Unix ms.
        /// </summary>
        public async Task<(string productId, long until)> LoadSubscriptionInfo(bool notifyObs = true)
        {
            var anonymToken = Guid.TryParse(_prefs.GetValue<string>(PREF_ANONYM_TOKEN, null), out var token) ? token : (Guid?)null;
            var info = await _apiGate.CheckSubscription(anonymToken);
            if (info != null)
            {
                if (info.IsOk)
                    _prefs.SetValues(new System.Collections.Generic.Dictionary<string, object>
                    {
                        { PREF_PRODUCT_ID, info.ProductId },
                        { PREF_VALID_UNTIL, info.ValidUntil }
                    });
                else
                    _prefs.ClearValues(PREF_PRODUCT_ID, PREF_VALID_UNTIL);
            }

            var productId = _prefs.GetValue(PREF_PRODUCT_ID, string.Empty);
            var until = _prefs.GetValue(PREF_VALID_UNTIL, 0L);
            var hasSubscription = !string.IsNullOrEmpty(productId) && until >= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            _identity.SetSubscription(hasSubscription ? 1 : 0);
            if (notifyObs)
                await _subscriptionObs.Notify(hasSubscription);
            return hasSubscription ? (productId, until) : (string.Empty, 0L);
        }

        /// <summary>
        /// A subscription the store reports as active but the server doesn't know is saved there.
        /// </summary>
        public async Task CheckSubscription()
        {
            var purchase = await _payments.CheckAdsSubscriptions();
            if (!string.IsNullOrEmpty(purchase?.ProductId) && _prefs.GetValue(PREF_PRODUCT_ID, string.Empty) != purchase.ProductId)
                await _payments.TrySaveSubscriptionOnServer(purchase);
        }

        public void ClearSubscriptionInfo(bool notifyObs)
        {
            _prefs.ClearValues(PREF_PRODUCT_ID, PREF_VALID_UNTIL, PREF_ANONYM_TOKEN);
            _identity.SetSubscription(0);
            if (notifyObs)
                _ = _subscriptionObs.Notify(false);
        }
    }
}
