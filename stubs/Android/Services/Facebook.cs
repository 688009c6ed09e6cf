// A plain stand-in of an outside service for running the app on .NET: the Facebook SDK's access
// token and login manager. There is no Facebook here, so no user is ever signed in with it: the
// current token is null, a refresh with a callback fails, and logging out does nothing.
namespace Xamarin.Facebook
{
    public sealed class AccessToken : Java.Lang.Object
    {
        private AccessToken() { }

        /// <summary>Answers of a token refresh.</summary>
        public interface IAccessTokenRefreshCallback
        {
            void OnTokenRefreshed(AccessToken accessToken);
            void OnTokenRefreshFailed(FacebookException exception);
        }

        /// <summary>Always null: no one is signed in with Facebook.</summary>
        public static AccessToken CurrentAccessToken => null;

        public string Token { get; }

        /// <summary>Without a current token there is nothing to refresh, so nothing happens.</summary>
        public static void RefreshCurrentAccessTokenAsync() { }

        /// <summary>Fails through the callback: there is no current token to refresh.</summary>
        public static void RefreshCurrentAccessTokenAsync(IAccessTokenRefreshCallback callback)
        {
            callback?.OnTokenRefreshFailed(new FacebookException("No current access token to refresh"));
        }
    }

    public class FacebookException : Java.Lang.RuntimeException
    {
        public FacebookException() { }
        public FacebookException(string message) : base(message) { }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginManager : Java.Lang.Object
    {
        private LoginManager() { }

        public static LoginManager Instance { get; } = new LoginManager();

        /// <summary>No one is signed in with Facebook, so there is nothing to end.</summary>
        public void LogOut() { }
    }
}
