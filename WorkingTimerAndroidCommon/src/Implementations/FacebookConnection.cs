/*
 * Adapts the Facebook SDK's static login state to IFacebookConnection: it reads the current access
 * token, logs out through the login manager and asks the SDK to refresh the token. It keeps no
 * state of its own, so every instance sees the same session.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using AndroidX.Activity;
using AndroidX.Activity.Result;
using Java.Lang;
using Org.Json;
using Xamarin.Facebook;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.AndroidCommon.Listeners;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Helpers;
using WorkingTimer.SharedObjects.Interfaces;
using Xamarin.Facebook.Login;
using Task = System.Threading.Tasks.Task;

namespace WorkingTimer.AndroidCommon.Implementations
{
    public class FacebookConnection : IFacebookConnection
    {
        #region Implementation of IFacebookConnection
        
        public Task<string> GetCurrentAccessToken()
        {
            // With no logged-in session the result is the empty string, never null.
            var token = AccessToken.CurrentAccessToken?.Token ?? string.Empty;
            return Task.FromResult(token);
        }

        public Task LogOut()
        {
            LoginManager.Instance.LogOut();
            return Task.CompletedTask;
        }

        public void RefreshCurrentAccessTokenAsync()
        {
            // The refresh is started but not awaited, so the method returns before any new token
            // exists.
            AccessToken.RefreshCurrentAccessTokenAsync();
        }
        #endregion
    }
}
