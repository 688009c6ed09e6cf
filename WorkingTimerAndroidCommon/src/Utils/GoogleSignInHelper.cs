/*
 * Builds an unconnected GoogleApiClient for default Google sign-in that also requests the email
 * and an ID token for the given web client id. Callers connect and disconnect it themselves.
 */
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Gms = Android.Gms.Auth.Api;

namespace WorkingTimer.AndroidCommon.Utils
{
    public static class GoogleSignInHelper
    {
        public static GoogleApiClient GetApiClient(Context context)
        {
            var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestEmail()
                .RequestIdToken("YOUR_WEB_CLIENT_ID.apps.googleusercontent.com")
                .Build();
            return new GoogleApiClient.Builder(context)
                .AddApi(Gms.Auth.GOOGLE_SIGN_IN_API, gso)
                .Build();
        }
    }
}
