/*
 * Adapts Facebook's access-token refresh callback to two .NET delegates: a refreshed token goes to
 * the success action and a FacebookException goes to the error action. If either delegate is null,
 * its event is dropped.
 */
using System;
using Java.Lang;
using Xamarin.Facebook;
using Exception = Java.Lang.Exception;

namespace WorkingTimer.App.Implementations
{
    /// <summary>
    /// Deriving from Java.Lang.Object is what lets Xamarin hand this instance to Java code as an
    /// interface implementation.
    /// </summary>
    public class FacebookAccessTokenRefreshCallback : Java.Lang.Object, global::Xamarin.Facebook.AccessToken.IAccessTokenRefreshCallback
    {
        private readonly Action<global::Xamarin.Facebook.AccessToken> _onSuccess;
        private readonly Action<global::Xamarin.Facebook.FacebookException> _onError;

        public FacebookAccessTokenRefreshCallback(Action<global::Xamarin.Facebook.AccessToken> onSuccess, Action<global::Xamarin.Facebook.FacebookException> onError)
        {
            _onSuccess = onSuccess;
            _onError = onError;
        }

        public void OnTokenRefreshed(global::Xamarin.Facebook.AccessToken accessToken)
        {
            _onSuccess?.Invoke(accessToken);
        }

        public void OnTokenRefreshFailed(FacebookException exception)
        {
            _onError?.Invoke(exception);
        }
    }
}
