/*
 * Sends sign-up, password sign-in, token revocation, user info and password-reset requests to the
 * configured identity server through one shared HttpClient. Most methods return an ApiResult,
 * where a single string argument carries error text and two arguments carry a value with a
 * message. Password sign-in, revocation and user info use IdentityModel client extensions. Sign-up
 * and password reset build raw HTTP requests, and external provider sign-ins are handed to
 * SignInExternalApiCall with the config. Sign-out and user info read the current access token from
 * Identity, and where a method catches exceptions it reports them to analytics and returns an
 * empty or null result instead.
 */
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using IdentityModel.Client;
using System;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimerApp.Core;

namespace WorkingTimer.SharedLogic.API
{
    /// <summary>
    /// Talks to the identity server for sign-up, token, revocation, user info and password reset.
    /// </summary>
    public class AuthApiGate
    {
        private readonly Identity _identity;
        private readonly IAnalytics _analytics;
        private readonly BaseConfig _config;
        private readonly IStringProvider _stringProvider;

        /// <summary>
        /// The client is static and created by the first instance only; later handler providers are
        /// ignored.
        /// </summary>
        private static HttpClient _httpClient;

        public AuthApiGate(Identity identity, IStringProvider stringProvider, IAnalytics analytics,
            IHttpClientHandlerProvider httpHandlerProvider, BaseConfig config)
        {
            _identity = identity;
            _stringProvider = stringProvider;
            _analytics = analytics;
            _config = config;

            if (_httpClient == null)
                _httpClient = new HttpClient(httpHandlerProvider.Provide());
        }

        public async Task<ApiResult<UserModel>> SignUp(SignUpModel data)
        {
            // IdentityUrl is joined to paths with no separator, so it must end in a slash for this
            // and the other endpoint URLs to resolve.
            var signUpUrl = _config.IdentityUrl + "account/signup";

            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

                var request = new HttpRequestMessage(HttpMethod.Post, signUpUrl)
                {
                    Content = httpContent
                };

                // The body is read before the status is checked, so it is available both for
                // parsing on success and as error text on a 400.
                var result = await _httpClient.SendAsync(request);
                var resultContent = await result.Content.ReadAsStringAsync();

                // Success returns the parsed user; a 400 returns the response body as the error
                // text; any other failure returns an empty error.
                if (result.IsSuccessStatusCode)
                {
                    return new ApiResult<UserModel>(JsonConvert.DeserializeObject<UserModel>(resultContent), "");
                }
                else if (result.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ApiResult<UserModel>(resultContent);
                }
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
            }

            // Reached for non-success statuses other than 400 and after any caught exception.
            return new ApiResult<UserModel>(string.Empty);
        }

        public async Task<ApiResult<AuthData>> SignIn(string email, string password)
        {
            // Uses the resource-owner password grant, sending the client key, secret and
            // configured scopes with the user's credentials; exceptions from this call are not
            // caught here.
            var result = await _httpClient.RequestPasswordTokenAsync(new PasswordTokenRequest { Address = _config.IdentityUrl + BaseConfig.TOKEN_ENDPOINT,
                ClientId = _config.ClientKey, ClientSecret = _config.ClientSecret, UserName = email, Password = password, Scope = _config.AuthScopes });
            if (result.IsError)
                return new ApiResult<AuthData>((result.ErrorType == ResponseErrorType.Protocol ? null : result.HttpErrorReason) ?? _stringProvider.GetString("invalidGrant"));

            // AccessTokenExpiration receives the token lifetime exactly as returned in ExpiresIn,
            // not a time computed here.
            var authData = new AuthData
            {
                AccessToken = result.AccessToken,
                RefreshToken = result.RefreshToken,
                Email = email,
                AccessTokenExpiration = result.ExpiresIn,
            };
            return new ApiResult<AuthData>(authData, "");
        }

        public Task<ApiResult<AuthData>> SignInWithFacebook(string accessToken)
            => SignInExternalApiCall.SignInExternal(_config, accessToken, null, "facebook");

        public Task<ApiResult<AuthData>> SignInWithTwitter(string accessToken, string tokenSecrete)
            => SignInExternalApiCall.SignInExternal(_config, accessToken, tokenSecrete, "twitter");

        public Task<ApiResult<AuthData>> SignInWithGoogle(string accessToken)
            => SignInExternalApiCall.SignInExternal(_config, accessToken, null, "google");

        /// <summary>
        /// Only the Apple variant passes a user model, and only the Twitter variant passes a second
        /// secret.
        /// </summary>
        public Task<ApiResult<AuthData>> SignInWithApple(string idToken, UserModel user)
            => SignInExternalApiCall.SignInExternal(_config, idToken, null, "apple", user);


        public async Task<string> SignOut()
        {
            bool isSignInExternal = _identity.IsSignInAsExternal();
            // External sessions revoke with a different client id, and the regular client key is
            // passed as the secret.
            var revocationRequest = new TokenRevocationRequest { Address = _config.IdentityUrl + BaseConfig.TOKEN_REVOCATION,
                ClientId = isSignInExternal ? _config.ClientKeyExt : _config.ClientKey,
                ClientSecret = isSignInExternal ? _config.ClientKey : _config.ClientSecret };
            string accessToken = _identity.GetUserAccessToken();

            // No token means nothing to revoke, which the service reads as a successful sign-out.
            if (accessToken == null)
                return string.Empty;

            try
            {
                revocationRequest.Token = accessToken;
                // The token is set on the request only after the null check, so a revocation call
                // is made only when a token exists.
                var result = await _httpClient.RevokeTokenAsync(revocationRequest);

                if (result.IsError)
                {
                    // Failed revocations are tracked with their status code, and the non-empty
                    // reason returned tells the caller sign-out failed.
                    _analytics.TrackApiFailure("sign out", string.Empty, (int)result.HttpStatusCode, result.HttpErrorReason);
                    return result.HttpErrorReason;
                }
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
            }

            // Exceptions return an empty string, which the service also reads as success and
            // clears local data.
            return string.Empty;
        }

        public async Task<UserModel> LoadUserInfo()
        {
            try
            {
                var userInfoRequest = new UserInfoRequest { Address = _config.IdentityUrl + BaseConfig.USER_INFO_ENDPOINT };

                // A null or expired token is not checked here; the server's error response takes
                // the failure path below.
                userInfoRequest.Token = _identity.GetUserAccessToken();
                var response = await _httpClient.GetUserInfoAsync(userInfoRequest);
                if (response.IsError)
                {
                    _analytics.TrackApiFailure("user info", string.Empty, (int)response.HttpStatusCode, response.Error);
                    return null;
                }

                // long.Parse throws if the sub claim is missing or not numeric, which the catch
                // turns into a null result; IsConfirmed is true only when email_verified is
                // exactly "1", so a value such as "true" yields false.
                var result = new UserModel()
                {
                    Email = response.TryGet("email"),
                    UserId = long.Parse(response.TryGet("sub")),
                    FirstName = response.TryGet("given_name"),
                    LastName = response.TryGet("family_name"),
                    IsConfirmed = response.TryGet("email_verified") == "1"
                };

                return result;
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                return null;
            }

        }

        public async Task<ApiResult<bool?>> ForgotPassRequest(string email)
        {
            // The null-coalescing keeps EscapeDataString from receiving null, because the URL is
            // built before the blank-email check.
            var forgotPassURI = $"{_config.IdentityUrl}account/forgotpass?email={Uri.EscapeDataString(email ?? string.Empty)}";

            // Blank emails are rejected before any request is sent.
            if (string.IsNullOrWhiteSpace(email))
                return new ApiResult<bool?>(_stringProvider.GetString("errorEmail"));

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, forgotPassURI);

                var result = await _httpClient.SendAsync(request);

                if (result.IsSuccessStatusCode == true)
                {
                    return new ApiResult<bool?>(true, _stringProvider.GetString("forgotPassSend"));
                }
                else
                {
                    // The raw body is read only here, since a successful response uses the
                    // localized forgotPassSend text instead.
                    var resultContent = await result.Content.ReadAsStringAsync();
                    // Any non-success response passes the raw body back as the error message.
                    return new ApiResult<bool?>(resultContent);
                }
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
            }


            // Reached only after a caught exception, and unlike the error paths above it carries a
            // false value with the unknownError text.
            return new ApiResult<bool?>(false, _stringProvider.GetString("unknownError"));
        }
    }
}
