/*
 * Talks to the identity server over HTTP: signs users up, signs them in with a password or an
 * external provider token, refreshes and revokes tokens, loads user claims and requests password
 * reset mail. Every address is _options.Url joined directly with a relative path, so Url must end
 * with a slash. This class only reads stored tokens through _identity and never writes them;
 * IdentityService saves the results. Several methods catch exceptions and report them to analytics
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using LorneVex.Core.Mobile.Observables;
using System.Net.Http.Headers;

namespace LorneVex.Core.Mobile.Auth
{
	public class IdentityServerApiGate
	{
		/// <summary>
		/// One client is shared by every instance, so per-request details such as content and
		/// credentials go on each request object rather than on the client.
		/// </summary>
		private static readonly HttpClient _httpClient = new HttpClient();

		public const string BASE_AUTH_SCOPES = "openid email profile offline_access";

		/// <summary>
		/// Path segment for the account API; for example a Url ending in "id/" gives
		/// "id/account/signup".
		/// </summary>
		private const string POSTFIX = "account/";

		private const string TOKEN_ENDPOINT = "connect/token";

		private const string TOKEN_REVOCATION = "connect/revocation";

		private const string USER_INFO_ENDPOINT = "connect/userinfo";

		private readonly SpecterIdentity _identity;

		private readonly IAnalytics _analytics;

		private readonly IStringProvider _stringProvider;

		private readonly AccountUnauthorizedObservable _unauthObs;

		private readonly IFacebookConnection _facebookConnection;

		private readonly IdentityServerOptions _options;

		public IdentityServerApiGate(
			IdentityServerOptions options,
			SpecterIdentity identity,
			IStringProvider stringProvider,
			IAnalytics analytics,
			AccountUnauthorizedObservable unauthObs,
			IFacebookConnection facebookConnection)
		{
			_options = options;
			_identity = identity;
			_stringProvider = stringProvider;
			_analytics = analytics;
			_unauthObs = unauthObs;
			_facebookConnection = facebookConnection;
		}

		/// <summary>
		/// Posts the model as JSON to account/signup. A success status yields the parsed UserModel,
		/// and 400 yields the response body as the error text. Any other status or an exception
		/// falls through to an empty error, which still fails IsOk because Data is null.
		/// </summary>
		public async Task<ApiResult<UserModel>> SignUp(SignUpModel data)
		{
			string apiUrl = _options.Url + POSTFIX + "signup";

			try
			{
				var json = JsonConvert.SerializeObject(data);
				var payload = new StringContent(json, Encoding.UTF8, "application/json");

				var httpReq = new HttpRequestMessage(HttpMethod.Post, apiUrl) { Content = payload };

				var result = await _httpClient.SendAsync(httpReq);

				string rsp = await result.Content.ReadAsStringAsync();

				if (result.IsSuccessStatusCode)
				{
					return new ApiResult<UserModel>(JsonConvert.DeserializeObject<UserModel>(rsp));
				}

				if (result.StatusCode == System.Net.HttpStatusCode.BadRequest)
				{
					return new ApiResult<UserModel>(rsp);
				}
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
			}

			return new ApiResult<UserModel>(string.Empty);
		}

		/// <summary>
		/// Uses the OAuth password grant with the first-party client credentials. On success the
		/// AuthData carries the email passed in, because the token response has none, and ExpiresIn
		/// seconds that SaveUserAuthData later turns into an absolute expiry. On error it falls
		/// back to the localized invalidGrant text when there is no HTTP reason phrase.
		/// </summary>
		public async Task<ApiResult<AuthData>> SignIn(string email, string password)
		{
			var response = await _httpClient.RequestPasswordTokenAsync(new PasswordTokenRequest { Address = _options.Url + TOKEN_ENDPOINT,
				ClientId = _options.ClientId, ClientSecret = _options.ClientSecret, UserName = email, Password = password, Scope = _options.Scopes });

			if (response.IsError)
			{
				return new ApiResult<AuthData>(response.HttpErrorReason ?? _stringProvider.GetString("invalidGrant"));
			}

			return new ApiResult<AuthData>(new AuthData
			{
				AccessToken = response.AccessToken,
				RefreshToken = response.RefreshToken,
				Email = email,
				AccessTokenExpiration = response.ExpiresIn
			});
		}

		public Task<ApiResult<AuthData>> SignInWithFacebook(string accessToken)
		{
			return SignInExternal(accessToken, null, "facebook");
		}

		public Task<ApiResult<AuthData>> SignInWithTwitter(string accessToken, string tokenSecrete)
		{
			return SignInExternal(accessToken, tokenSecrete, "twitter");
		}

		public Task<ApiResult<AuthData>> SignInWithGoogle(string accessToken)
		{
			return SignInExternal(accessToken, null, "google");
		}

		// Do not make them Public, outer class must send provide name
		private async Task<ApiResult<AuthData>> SignInExternal(string accessToken, string tokenSecret, string provider)
		{
			// Sends a custom grant whose type is the provider name ("facebook", "twitter" or
			// "google"), using the external client credentials. The provider token travels as the
			// accessToken parameter, and tokenSecret is null except for Twitter. The AuthData has
			// no Email, so SaveUserAuthData keeps the previously stored last email.
			var request = new TokenRequest { Address = _options.Url + TOKEN_ENDPOINT, ClientId = _options.ExternalClientId, ClientSecret = _options.ExternalClientSecret };
			var data = new Dictionary<string, string>
			{
				{ "scope", _options.Scopes },
				{ "accessToken", accessToken },
				{ "tokenSecret", tokenSecret }
			};

			request.GrantType = provider;
			request.Parameters = data;
			var response = await _httpClient.RequestTokenAsync(request);

			if (response.IsError)
			{
				return new ApiResult<AuthData>(response.HttpErrorReason);
			}

			return new ApiResult<AuthData>(new AuthData
			{
				AccessToken = response.AccessToken,
				RefreshToken = response.RefreshToken,
				AccessTokenExpiration = response.ExpiresIn
			});
		}

		/// <summary>
		/// Revokes only the stored access token. Returns an empty string when no token is stored,
		/// on success, or after an exception, and returns the HTTP reason phrase when the server
		/// rejects the request; IdentityService clears local data only on an empty result.
		/// </summary>
		public async Task<string> SignOut()
		{
			bool isExternalSignIn = _identity.IsSignInAsExternal();
			// The revocation endpoint authenticates the client, so the credentials match the
			// client that obtained the token: external for provider sign-ins, first-party
			// otherwise.
			var revocationRequest = new TokenRevocationRequest {
				Address = _options.Url + TOKEN_REVOCATION,
				ClientId = isExternalSignIn ? _options.ExternalClientId : _options.ClientId,
				ClientSecret = isExternalSignIn ? _options.ExternalClientSecret : _options.ClientSecret };

			var accessToken = _identity.GetUserAccessToken();

			if (accessToken == null)
			{
				return string.Empty;
			}

			try
			{
				revocationRequest.Token = accessToken;
				TokenRevocationResponse response = await _httpClient.RevokeTokenAsync(revocationRequest);

				if (response.IsError)
				{
					_analytics.TrackApiFailure("sign out", string.Empty, (int)response.HttpStatusCode, response.HttpErrorReason);
					return response.HttpErrorReason;
				}
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
			}

			return string.Empty;
		}

		/// <summary>
		/// External sign-ins are renewed by repeating the provider grant with the stored provider
		/// token. Google is the exception: it returns an empty AuthData without a request, and that
		/// counts as IsOk because Data is non-null and Error is null. Password sign-ins use the
		/// refresh-token grant. HTTP errors, network errors and exceptions return null instead of
		/// an ApiResult, so callers must null-check.
		/// </summary>
		public async Task<ApiResult<AuthData>> RefreshToken()
		{
			if (_identity.IsSignInAsExternal())
			{
				var accessToken = _identity.GetUserSignInProviderAccessToken();
				var provider = _identity.GetUserSignInProvider();
				switch (provider)
				{
					case "google":
						return new ApiResult<AuthData>(new AuthData());
					default:
						return await SignInExternal(accessToken, _identity.GetExternalTokenSecret(), provider);
				}
			}
			var refreshRequest = new RefreshTokenRequest { Address = _options.Url + TOKEN_ENDPOINT, ClientId = _options.ClientId, ClientSecret = _options.ClientSecret };
			try
			{
				refreshRequest.RefreshToken = _identity.GetUserRefreshToken();
				TokenResponse response = await _httpClient.RequestRefreshTokenAsync(refreshRequest);
				if (response.ErrorType == ResponseErrorType.Http)
				{
					// http error, e.g. refresh token expired
					return null;
				}

				if (response.ErrorType == ResponseErrorType.Exception)
				{
					// network error
					return null;
				}

				// The named argument selects the data constructor, so any other error kind gives
				// null Data with Error unset, and IsOk is false only because Data is null.
				return new ApiResult<AuthData>(
					data: response.IsError
						? null
						: new AuthData()
						{
							AccessToken = response.AccessToken,
							RefreshToken = response.RefreshToken,
							Email = _identity.GetLastEmail(),
							AccessTokenExpiration = response.ExpiresIn
						});
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
				return null;
			}
		}

		/// <summary>
		/// Reads claims from the userinfo endpoint with the stored access token. The sub claim must
		/// be a decimal integer: long.Parse throws when it is missing or not numeric, and that
		/// exception reaches the caller because this method has no catch. An error response is
		/// reported to analytics and gives null.
		/// </summary>
		public async Task<UserModel> LoadUserInfo()
		{
			var userInfoRequest = new UserInfoRequest { Address = _options.Url + USER_INFO_ENDPOINT };
			userInfoRequest.Token = _identity.GetUserAccessToken();
			var response = await _httpClient.GetUserInfoAsync(userInfoRequest);
			if (response.IsError)
			{
				_analytics.TrackApiFailure("user info", string.Empty, (int)response.HttpStatusCode, response.Error);
				return null;
			}

			return new UserModel
			{
				Email = response.TryGet("email"),
				UserId = long.Parse(response.TryGet("sub")),
				FirstName = response.TryGet("given_name"),
				LastName = response.TryGet("family_name")
			};
		}

		/// <summary>
		/// A blank or null email returns the localized errorEmail error without sending a request.
		/// A success status gives Data true with the forgotPassSend message, and a failing status
		/// gives its body as the error.
		/// </summary>
		public async Task<ApiResult<bool?>> ForgotPassRequest(string email)
		{
			var url = _options.Url + $"account/forgotpass?email={Uri.EscapeDataString(email ?? string.Empty)}";

			if (string.IsNullOrWhiteSpace(email))
			{
				return new ApiResult<bool?>(_stringProvider.GetString("errorEmail"));
			}

			try
			{
				var httpReq = new HttpRequestMessage(HttpMethod.Post, url);
				var resp = await _httpClient.SendAsync(httpReq);
				if (resp.IsSuccessStatusCode)
				{
					return new ApiResult<bool?>(true, _stringProvider.GetString("forgotPassSend"));
				}
				else
				{
					var respTxt = await resp.Content.ReadAsStringAsync();
					return new ApiResult<bool?>(respTxt);
				}
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
			}
			// Reached only after an exception. IsOk is true here because Data false is non-null
			// and Error is unset, so callers must read Data itself.
			return new ApiResult<bool?>(false, _stringProvider.GetString("unknownError"));
		}
	}
}
