/*
 * Keeps the locally stored sign-in state in step with the authentication API. Each sign-in path
 * calls AuthApiGate and, when the result carries an access token, writes the auth data into the
 * shared Identity, with the provider name for external logins. SignOut asks the server first and
 * wipes local data only when no error text came back. TryRefreshToken renews a session either by
 * signing in again with a fresh Facebook or Google token or by calling the refresh endpoint. A
 * semaphore keeps at most one refresh running, and ApiCallWrapper calls it around failing
 * requests.
 */
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.Auth
{
    public class IdentityService
    {
        private readonly Identity _identity;
        private readonly AuthApiGate _apiGate;
        /// <summary>
        /// Its initial count of one lets TryRefreshToken claim it without waiting. A caller that
        /// finds it taken returns at once rather than queueing behind the running refresh.
        /// </summary>
        private readonly SemaphoreSlim _refreshTokenSemaphore = new SemaphoreSlim(1);
        private readonly IFacebookConnection _facebookConnection;
        private readonly IAnalytics _analytics;
        private readonly RefreshAccessTokenApiCall _refreshTokenCall;
        private readonly IGoogleConnection _googleConnection;
        private readonly IConnectionValidator _connValidator;

        public IdentityService(Identity identity, AuthApiGate apiGate, IFacebookConnection facebookConnection, IAnalytics analytics,
            RefreshAccessTokenApiCall refreshTokenCall, IGoogleConnection googleConnection, IConnectionValidator connValidator)
        {
            _apiGate = apiGate;
            _identity = identity;
            _facebookConnection = facebookConnection;
            _analytics = analytics;
            _refreshTokenCall = refreshTokenCall;
            _googleConnection = googleConnection;
            _connValidator = connValidator;
        }

        /// <summary>
        /// Anonymous sessions count as signed in. Otherwise any non-empty stored access token does,
        /// and a null token yields false through the null-conditional comparison.
        /// </summary>
        public bool IsSignIn()
        {
            if (_identity.IsSignInAnonymous())
                return true;

            var token = _identity.GetUserAccessToken();
            return token?.Length > 0;
        }

        /// <summary>
        /// Only the API error text is returned. Auth data is stored just when the call succeeded
        /// and carried an access token.
        /// </summary>
        public async Task<string> SignIn(string email, string password)
        {
            var result = await _apiGate.SignIn(email, password);
            if (result.IsOk)
            {
                if (!string.IsNullOrEmpty(result.Data?.AccessToken))
                {
                    // Falls back to the email the caller passed in when the response leaves it
                    // blank.
                    if (string.IsNullOrWhiteSpace(result.Data.Email))
                        result.Data.Email = email;

                    _identity.SaveUserAuthData(result.Data);
                    // Only the password path clears provider data, and it does so after saving the
                    // auth data. The external sign-ins below store provider data instead.
                    _identity.ClearUserProviderData();
                }
            }

            return result.Error;
        }

        public async Task<ApiResult<AuthData>> SignInWithFacebook(string accessToken)
        {
            var result = await _apiGate.SignInWithFacebook(accessToken);
            if (result.IsOk)
            {
                if (!string.IsNullOrEmpty(result.Data?.AccessToken))
                {
                    // The provider names "facebook" and "google" written here are the values that
                    // SignOut and TryRefreshToken branch on.
                    _identity.SaveUserProviderData("facebook", accessToken);
                    _identity.SaveUserAuthData(result.Data);
                }
            }

            // This runs whether or not the sign-in succeeded. When RestoreUserProfile reports
            // false, the profile is fetched through LoadUserInfo. Only the Facebook path does
            // this.
            if (!_identity.RestoreUserProfile())
                await LoadUserInfo();

            return result;
        }

        public async Task<ApiResult<AuthData>> SignInWithGoogle(string idToken)
        {
            var result = await _apiGate.SignInWithGoogle(idToken);
            if (result.IsOk)
            {
                if (!string.IsNullOrEmpty(result.Data?.AccessToken))
                {
                    _identity.SaveUserProviderData("google", idToken);
                    _identity.SaveUserAuthData(result.Data);
                }
            }

            return result;
        }

        public async Task<ApiResult<AuthData>> SignInWithApple(string idToken, UserModel user)
        {
            var result = await _apiGate.SignInWithApple(idToken, user);
            if (result.IsOk)
            {
                if (!string.IsNullOrEmpty(result.Data?.AccessToken))
                {
                    _identity.SaveUserProviderData("apple", idToken);
                    _identity.SaveUserAuthData(result.Data);
                }
            }

            return result;
        }

        public async Task<ApiResult<AuthData>> SignInWithTwitter(string accessToken, string tokenSecrete)
        {
            var result = await _apiGate.SignInWithTwitter(accessToken, tokenSecrete);
            if (result.IsOk)
            {
                if (!string.IsNullOrEmpty(result.Data?.AccessToken))
                {
                    _identity.SaveUserProviderData("twitter", null);
                    _identity.SaveUserAuthData(result.Data);
                }
            }

            return result;
        }

        /// <summary>
        /// A successful sign-up only fills Identity.Account with the submitted names and email. No
        /// access token is saved here.
        /// </summary>
        public async Task<ApiResult<UserModel>> SignUp(SignUpModel data)
        {
            var result = await _apiGate.SignUp(data);
            if (result.IsOk)
            {
                var account = new IdentityAccount
                {
                    FirstName = data.FirstName,
                    LastName = data.LastName,
                    Email = data.Email
                };
                _identity.Account = account;
            }

            return result;
        }

        public void SignInAnonymous()
        {
            _identity.SetSignInAnonym();
        }

        public async Task<string> SignOut()
        {
            // The server call is skipped for anonymous sessions, which leaves result empty. An
            // exception from that call is tracked and also leaves result empty, so local data is
            // still wiped. A non-empty error text from the server keeps the local session in
            // place.
            _analytics.TrackSignOut();

            string result = string.Empty;
            try
            {
                if (!_identity.IsSignInAnonymous())
                    result = await _apiGate.SignOut();

                if (_identity.IsSignInAsExternal())
                {
                    var provider = _identity.GetUserSignInProvider();

                    if (provider == "google")
                        _googleConnection.Logout();
                    else if (provider == "facebook")
                        await _facebookConnection.LogOut();
                }
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
            }

            if (string.IsNullOrEmpty(result))
            {
                await _identity.ClearUserData();
                _identity.Account = null;
            }

            return result;
        }

        public async Task<UserModel> LoadUserInfo()
        {
            var user = await _apiGate.LoadUserInfo();
            // The user is stored only when the API returned one, and a null is passed back to the
            // caller unchanged.
            if (user != null)
                _identity.SetUserInfoData(user);
            return user;
        }

        public async Task ReloadUserInfo()
        {
            await LoadUserInfo();
        }

        public Task<ApiResult<bool?>> ForgotPassRequest(string email)
            => _apiGate.ForgotPassRequest(email);

        /// <summary>
        /// Returns true without refreshing when offline or when another refresh holds the
        /// semaphore, so true means no failure was seen, not that a new token exists. The early
        /// returns of false inside try still pass through finally, which releases the semaphore.
        /// </summary>
        public async Task<bool> TryRefreshToken(bool forceRefresh = false)
        {
            if (!await _connValidator.IsConnected())
                return true;

            if (!(await _refreshTokenSemaphore.WaitAsync(0)))
                return true;

            bool retVal = true;
            try
            {
                // External sessions renew by signing in again with a new provider token. Providers
                // other than Facebook and Google match no branch and return true.
                if (_identity.IsSignInAsExternal())
                {
                    string providerToken = null;
                    var provider = _identity.GetUserSignInProvider();

                    if (provider == "facebook")
                    {
                        // The current Facebook token is read after the refresh request and
                        // exchanged through SignInWithFacebook, which saves the new auth data on
                        // success.
                        _facebookConnection.RefreshCurrentAccessTokenAsync();
                        providerToken = await _facebookConnection.GetCurrentAccessToken();

                        if (string.IsNullOrEmpty(providerToken) || (await SignInWithFacebook(providerToken))?.IsOk != true)
                            return false;
                    }
                    else if (provider == "google")
                    {
                        providerToken = await _googleConnection.TryRefreshToken();
                        if (string.IsNullOrEmpty(providerToken) || (await SignInWithGoogle(providerToken))?.IsOk != true)
                            return false;
                    }
                }
                else
                {
                    var expiration = _identity.GetAccessTokenExpiration();

                    // A non-forced refresh with no stored expiration reports failure. With
                    // forceRefresh set, the short-circuit never reads the expiration, so a missing
                    // one is fine.
                    if (!forceRefresh && !expiration.HasValue)
                        return false;

                    // Compared against local Now, so an expiration one minute in the future skips
                    // the call and returns true.
                    if (forceRefresh || expiration.Value <= DateTimeOffset.Now)
                    {
                        var result = await _refreshTokenCall.RefreshToken();

                        // A failed response, or one without an access token, leaves the stored
                        // auth data untouched.
                        if (result?.IsOk != true ||
                            string.IsNullOrEmpty(result?.Data?.AccessToken))
                            return false;

                        _identity.SaveUserAuthData(result.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is tracked and turns the result into false.
                _analytics.TrackException(ex);
                retVal = false;
            }
            finally
            {
                _refreshTokenSemaphore.Release();
            }

            return retVal;
        }
    }
}
