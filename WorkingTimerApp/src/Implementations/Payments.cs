/*
 * Wraps the in-app billing plugin for ad-removal subscriptions: buying one, acknowledging a
 * purchase token with retries, finding the active subscription and loading product details. Every
 * billing method connects first and disconnects in a finally block, so each call opens and closes
 * its own connection. A successful purchase flows into TrySaveSubscriptionOnServer. That method
 * records the subscription in preferences, publishes a payment event for signed-in users, stores
 * it through SubscriptionApiGate and then notifies ItemPurchasedObservable. Expiry is the
 * transaction date plus the months that GetMonthBySubId gives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Enums;
using WorkingTimer.SharedObjects.Events;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Observables;
using DateTimeOffset = System.DateTimeOffset;

namespace WorkingTimer.App.Implementations
{
    public class Payments
    {
        public const string PRODUCT_ID_REMOVE_ADS = "remove_ads_sub";
        public const string PRODUCT_ID_REMOVE_ADS_3M = "remove_ads_sub_3m";
        public const string PRODUCT_ID_REMOVE_ADS_6M = "remove_ads_sub_6m";
        public const string PRODUCT_ID_ADD_PROFILE = "add_profile";
        public const string PRODUCT_ID_ADD_ATTENDANCE_EXPORT = "add_attendance_export";

        /// <summary>
        /// Only Purchased and Restored count as successful; purchases in any other state are
        /// skipped by PayRemoveAds and CheckAdsSubscriptions.
        /// </summary>
        private static readonly PurchaseState[] SUCCESS_PAYMENT_STATES = { PurchaseState.Purchased, PurchaseState.Restored };
        /// <summary>
        /// Holds only the three ad-removal subscription ids; the profile and attendance-export
        /// products are never queried or matched through this list.
        /// </summary>
        private static readonly string[] WT_SUB_IDS = { PRODUCT_ID_REMOVE_ADS, PRODUCT_ID_REMOVE_ADS_3M, PRODUCT_ID_REMOVE_ADS_6M };

        private readonly Identity _identity;
        private readonly IBus _bus;
        private readonly IAnalytics _analytics;
        private readonly ItemPurchasedObservable _purchaseObs;
        private readonly SubscriptionApiGate _subApiGate;
        private readonly IPreferenceStore _prefs;

        public Payments(
            Identity identity,
            IBus bus,
            IAnalytics analytics,
            ItemPurchasedObservable purchaseObs,
            SubscriptionApiGate subApiGate,
            IPreferenceStore prefs)
        {
            _identity = identity;
            _bus = bus;
            _analytics = analytics;
            _purchaseObs = purchaseObs;
            _subApiGate = subApiGate;
            _prefs = prefs;
        }

        /// <summary>
        /// Makes up to four attempts, 500 ms apart, to acknowledge the token. A failed connection
        /// returns false at once with no retry; only exceptions lead to another attempt. The
        /// finally block disconnects after every attempt, including the successful return, so each
        /// loop pass reconnects from scratch.
        /// </summary>
        public async Task<bool> TryAcknowledgePurchaseAsync(string purchaseToken)
        {
            for (int i = 0; i < 4; i++) {
                try {
                    var connected = await CrossInAppBilling.Current.ConnectAsync();
                    
                    if (!connected) return false;
                    
                    await CrossInAppBilling.Current.AcknowledgePurchaseAsync(purchaseToken);

                    return true;
                } catch (Exception exception) {
                    _analytics.TrackException(exception);
                } finally {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }

                await Task.Delay(500);
            }

            return false;
        }

        /// <summary>
        /// Pays for removing ads
        /// </summary>
        public async Task PayRemoveAds(int months = 1)
        {
            // Any months value other than 3 or 6, such as 12 or 0, buys the one-month product.
            var pid = PRODUCT_ID_REMOVE_ADS;

            if (months == 3) pid = PRODUCT_ID_REMOVE_ADS_3M;
            if (months == 6) pid = PRODUCT_ID_REMOVE_ADS_6M;

            try {
                var connected = await CrossInAppBilling.Current.ConnectAsync();
                
                if (!connected) return;

                // The token is created before purchasing and only for anonymous users; signed-in
                // users get null. MassTransit's NewId yields a sequential Guid.
                var anonymToken = _identity.IsSignInAnonymous() ? MassTransit.NewId.NextGuid() : (Guid?)null;

                // No verification callback is passed, so acceptance rests on the returned purchase
                // state alone.
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(pid, ItemType.Subscription, verifyPurchase: null);

                // A null purchase is recorded in analytics as a failed purchase.
                if (purchase == null) {
                    _analytics.TrackPurchase(pid, "remove_ads", pid, false, 1, null);
                    return;
                }

                if (SUCCESS_PAYMENT_STATES.Contains(purchase.State)) {

                    _analytics.TrackPurchase(pid, "remove_ads", pid, true, 1, null);

                    await TrySaveSubscriptionOnServer(purchase, anonymToken);
                }
            } catch (Exception ex) {
                _analytics.TrackException(ex);
            } finally {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        /// <summary>
        /// Returns null when billing cannot connect or throws. It returns an empty
        /// InAppBillingPurchase when the check worked but no ad-removal subscription is in a
        /// success state, and otherwise the subscription that expires last.
        /// </summary>
        public async Task<InAppBillingPurchase> CheckAdsSubscriptions()
        {
            var billing = CrossInAppBilling.Current;

            try {
                var connected = await billing.ConnectAsync();

                if (!connected) return null;

                var purchases = (await billing.GetPurchasesAsync(ItemType.Subscription));

                // Example: a 3-month sub bought Jan 10 expires Apr 10 and beats a 1-month sub
                // bought Mar 1 that expires Apr 1.
                var activePurchase = purchases
                    .Where(x => WT_SUB_IDS.Contains(x.ProductId) && SUCCESS_PAYMENT_STATES.Contains(x.State)) 
                    .OrderByDescending(x => new DateTimeOffset(x.TransactionDateUtc.AddMonths(GetMonthBySubId(x.ProductId))).ToUnixTimeMilliseconds())
                    .FirstOrDefault();

                return activePurchase ?? new InAppBillingPurchase();
            } catch (InAppBillingPurchaseException pEx) {
                _analytics.TrackException(pEx);
            } catch (Exception ex) {
                _analytics.TrackException(ex);
            } finally {
                await billing.DisconnectAsync();
            }

            return null;
        }

        /// <summary>
        /// Returns the ad-removal products with true, or an empty list with false when not
        /// connected or on any exception, so callers can tell a failed query from an empty result.
        /// </summary>
        public async Task<(List<InAppBillingProduct>, bool)> GetItemsDesc()
        {
            var billing = CrossInAppBilling.Current;

            var emptyResult = (new List<InAppBillingProduct>(), false);

            try {
                var connected = await billing.ConnectAsync();

                if (!connected) return emptyResult;

                // The same ids are queried both as in-app items and as subscriptions; a null
                // answer from either becomes empty, and Union drops products that are equal across
                // both results.
                var consumableProductsTask = await billing.GetProductInfoAsync(ItemType.InAppPurchase, WT_SUB_IDS);
                var consumableProducts = consumableProductsTask ?? Enumerable.Empty<InAppBillingProduct>();

                var subProductsTask = await billing.GetProductInfoAsync(ItemType.Subscription, WT_SUB_IDS);
                var subProducts = subProductsTask ?? Enumerable.Empty<InAppBillingProduct>();

                var lst = consumableProducts.Union(subProducts).ToList();

                return (lst, true);
            } catch (InAppBillingPurchaseException pEx) {
                _analytics.TrackException(pEx);
            } catch (Exception ex) {
                _analytics.TrackException(ex);
            } finally {
                await billing.DisconnectAsync();
            }

            return emptyResult;
        }

        /// <summary>
        /// Preferences are written before the server work, so the pending flag, product id and
        /// expiry stay set even if publishing or saving fails.
        /// </summary>
        public async Task TrySaveSubscriptionOnServer(InAppBillingPurchase purchase, Guid? anonymToken = null)
        {
            // Example: a 6-month sub with a transaction date of Jan 1 gives validUntil of Jul 1,
            // expressed in Unix milliseconds.
            var validUntil = new DateTimeOffset(purchase.TransactionDateUtc.AddMonths(GetMonthBySubId(purchase.ProductId))).ToUnixTimeMilliseconds();

            _prefs.SetValue("subscriptionIsPending", true);
            _prefs.SetValue("subscription-product-id", purchase.ProductId);
            _prefs.SetValue("subscription-api-valid", validUntil);

            try {
                var isAnonym = _identity.IsSignInAnonymous();

                if (!isAnonym) {
                    await _bus.PublishAsync(
                        new PaymentEvent(_identity.GetUserId(), purchase.Id, purchase.PurchaseToken, (WTPurchaseState)purchase.State,
                            purchase.TransactionDateUtc));
                }

                var subInfo = new SubscriptionInfo {
                    IsOk = true,
                    ProductId = purchase.ProductId,
                    PurchaseToken = purchase.PurchaseToken,
                    TransactionId = null,
                    Type = SubscriptionType.GooglePlay,
                    ValidUntil = validUntil,
                    ItemName = purchase.ProductId
                };

                // Anonymous saves need a non-null anonymToken, which PayRemoveAds creates; a null
                // one throws here and is only tracked by the catch.
                if (isAnonym) {
                    subInfo.AnonymToken = anonymToken.Value;
                }

                var subInfoSaved = await _subApiGate.SaveSubscriptionInfo(subInfo, !isAnonym);

                // The anonymous token is kept locally only when the server save reported success.
                if (subInfoSaved && isAnonym) {
                    _prefs.SetValue("subscriptionAnonymToken", subInfo.AnonymToken.ToString());
                }
            } catch (Exception ex) {
                _analytics.TrackException(ex);
            }

            // Sits outside the try/catch, so observers are notified whether or not the save
            // succeeded.
            await _purchaseObs.Notify(0);
        }

        /// <summary>
        /// Maps a product id to its subscription length: the 3m and 6m ids give 3 and 6, and any
        /// other id, including unknown or null, gives 1.
        /// </summary>
        public static int GetMonthBySubId(string subId)
        {
            if (subId == PRODUCT_ID_REMOVE_ADS_3M) return 3;
            if (subId == PRODUCT_ID_REMOVE_ADS_6M) return 6;

            return 1;
        }
    }
}
