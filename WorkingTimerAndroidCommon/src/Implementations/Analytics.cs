/*
 * Sends analytics events to Firebase Analytics and non-fatal exceptions to Firebase Crashlytics,
 * behind the IAnalytics interface. Each public method builds a Bundle of string, boolean, int or
 * double parameters and logs one named event. Each one catches and discards any failure, so
 * tracking never throws into the caller. The backend, UX and API-failure helpers all go through
 * TrackEvent with a fixed category and priority 0.
 */
using Android.OS;
using Firebase.Analytics;
using Firebase.Crashlytics;
using System;
using Microsoft.Azure.ServiceBus;
using LorneVex.Core.Mobile.Interfaces;
using Context = Android.Content.Context;

namespace WorkingTimer.AndroidCommon.Implementations
{
    public class Analytics : IAnalytics
    {
        /// <summary>
        /// Obtained once from the context in the constructor and reused by every Track method.
        /// </summary>
        private readonly FirebaseAnalytics _firebaseAnalytics;
        
        public Analytics(Context context)
        {
            _firebaseAnalytics = FirebaseAnalytics.GetInstance(context);
        }
        
        public void TrackException(Exception ex)
        {
            // Service Bus communication failures are dropped before they reach Crashlytics.
            if (ex is ServiceBusCommunicationException)
                return;
                
            try
            {
                // Crashlytics takes a Java Throwable, so the .NET exception is wrapped first. If
                // wrapping or recording fails, the catch below swallows it.
                FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
            }
            catch
            {
                // ignored
            }
        }

        public void TrackSignIn(string provider, bool isOk, string email)
        {
            try
            {
                var parameters = new Bundle();
                // The provider name goes under the sign_up key of the login event, next to the
                // success flag.
                parameters.PutString("sign_up", provider);
                parameters.PutBoolean("isOk", isOk);
                _firebaseAnalytics.LogEvent("login", parameters);
            }
            catch
            {
                // ignored
            }
        }

        public void TrackSignUp(bool isOk, string email)
        {
            try
            {
                var parameters = new Bundle();
                parameters.PutBoolean("isOk", isOk);
                _firebaseAnalytics.LogEvent("sign_up", parameters);
            }
            catch
            {
                // ignored
            }
        }
        
        public void TrackEvent(string eventName, string category, string data, int priority)
        {
            try
            {
                var parameters = new Bundle();
                parameters.PutString("category", category);
                parameters.PutInt("priority", priority);
                parameters.PutString("data", data);
                _firebaseAnalytics.LogEvent(eventName, parameters);
            }
            catch
            {
                // ignored
            }
        }

        public void TrackPurchase(string itemName, string itemType, string itemId, bool success = true, decimal price = 1, string currency = null)
        {
            try
            {
                // With no currency given, the currency code of the default locale is used. If that
                // lookup throws, the catch drops the whole event.
                currency = currency ?? Java.Util.Currency.GetInstance(Java.Util.Locale.Default).CurrencyCode;
                var parameters = new Bundle();
                parameters.PutString("item", itemName);
                parameters.PutString("item_type", itemType);
                parameters.PutString("item_id", itemId);
                parameters.PutBoolean("isOk", success);
                // Bundle has no decimal type, so the price is sent as a double.
                parameters.PutDouble("price", (double)price);
                parameters.PutString("currency", currency);
                _firebaseAnalytics.LogEvent("purchase", parameters);
            }
            catch
            {
                // ignored
            }
        }

        public void TrackSignOut()
        {
            try
            {
                var parameters = new Bundle();
                _firebaseAnalytics.LogEvent("signout", parameters);
            }
            catch
            {
                // ignored
            }
        }

        public void TrackBackendEvent(string eventName, string data)
        {
            TrackEvent(eventName, "backend", data, 0);
        }

        public void TrackUXEvent(string eventName, string data)
        {
            TrackEvent(eventName, "ux", data, 0);
        }

        public void TrackApiFailure(string url, string param, int code, string response)
        {
            // The four values are joined with colons into the data field. For example, url a,
            // param b, code 500 and response c give a:b:500:c.
            TrackEvent("api_failure", "api", $"{url}:{param}:{code}:{response}", 0);
        }
    }
}
