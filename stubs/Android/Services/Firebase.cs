// A plain stand-in of an outside service for running the app on .NET: Firebase Analytics and
// Firebase Crashlytics. Nothing is sent anywhere: analytics events are written to the debug output
// (System.Diagnostics.Debug), recorded exceptions and the user id to standard error.
using System;
using System.Diagnostics;

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics _instance = new FirebaseAnalytics();

        private FirebaseAnalytics() { }

        public static FirebaseAnalytics GetInstance(global::Android.Content.Context context) => _instance;

        /// <summary>Writes the event's name and parameters to the debug output.</summary>
        public void LogEvent(string name, global::Android.OS.Bundle parameters)
        {
            Debug.WriteLine("[FirebaseAnalytics] " + name + " " + parameters);
        }
    }
}

namespace Firebase.Crashlytics
{
    public sealed class FirebaseCrashlytics : Java.Lang.Object
    {
        private FirebaseCrashlytics() { }

        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        /// <summary>Writes the user id to standard error.</summary>
        public void SetUserId(string identifier)
        {
            Console.Error.WriteLine("[FirebaseCrashlytics] user id: " + identifier);
        }

        /// <summary>Writes the exception (and the .NET one it wraps) to standard error.</summary>
        public void RecordException(Java.Lang.Throwable throwable)
        {
            if (throwable == null)
                return;
            var inner = throwable.InnerException;
            var text = inner != null
                ? inner.GetType().FullName + ": " + inner.Message
                : throwable.GetType().FullName + ": " + throwable.Message;
            Console.Error.WriteLine("[FirebaseCrashlytics] recorded " + text);
        }
    }
}
