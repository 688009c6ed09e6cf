/*
 * Adapts the Play services IResultCallback to a .NET delegate and passes the untyped Java result
 * through for the caller to cast; a null delegate is ignored.
 */
using System;
using Android.Gms.Common.Apis;
using Java.Lang;
using Object = Java.Lang.Object;

namespace WorkingTimer.App.Implementations
{
    public class GoogleSignInCallback : Java.Lang.Object, IResultCallback
    {
        private readonly Action<Object> _onResult;

        public GoogleSignInCallback(Action<Object> onResult)
        {
            _onResult = onResult;
        }

        public void OnResult(Object result)
        {
            _onResult?.Invoke(result);
        }
    }
}
