/*
 * Contract for reporting exceptions, API failures, purchases, sign-in, sign-up, sign-out and named
 * events to analytics.
 */
using System;

namespace LorneVex.Core.Mobile.Interfaces
{
    public interface IAnalytics
    {
        void TrackException(Exception ex);
        void TrackBackendEvent(string eventName, string data);
        void TrackUXEvent(string eventName, string data);

        /// <summary>
        /// Unless the caller passes them, a purchase is reported as successful at price 1 with no
        /// currency.
        /// </summary>
        void TrackPurchase(string itemName, string itemType, string itemId, bool success = true, decimal price = 1,
            string currency = null);

        void TrackApiFailure(string url, string param, int code, string response);
        void TrackEvent(string eventName, string category, string data = null, int priority = 0);
        void TrackSignOut();
        void TrackSignIn(string provider, bool isOk, string email);
        void TrackSignUp(bool isOk, string email);
    }
}
