/*
 * Adapts a typed .NET delegate to the AndroidX activity-result callback. The result object is cast
 * to T, so a mismatched T throws InvalidCastException when the result arrives.
 */
using Android.Runtime;
using AndroidX.Activity.Result;
using AndroidX.Fragment.App;

using Java.Lang;
using System;

namespace WorkingTimer.AndroidCommon.Listeners {
    public class ActivityResultCallback<T> : Java.Lang.Object, IActivityResultCallback {
        private readonly Action<T> _onResult;

        public ActivityResultCallback(Action<T> onResult) {
            _onResult = onResult;
        }


        public void OnActivityResult(Java.Lang.Object p0) {
            _onResult((T)(object)p0);
        }
    }
}
