/*
 * Obtains fresh authentication data for the signed-in user. External sign-ins sign in again with
 * the provider token through SignInExternalApiCall. The exception is the google provider, which
 * gets an empty AuthData at once. Everyone else sends an OAuth refresh-token request to the
 * identity server. Transport failures return null, while a token error from the server returns an
 * ApiResult whose data is null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core;

namespace WorkingTimer.SharedLogic.API
{
	public class RefreshAccessTokenApiCall
	{
		private readonly Identity _identity;
		private readonly IAnalytics _analytics;
		private readonly WorkingTimerApp.Core.BaseConfig _config;
		/// <summary>
		/// A plain HttpClient used only for the token request. It is not built from a handler
		/// provider.
		/// </summary>
		private static readonly HttpClient _httpClient = new HttpClient();

		public RefreshAccessTokenApiCall(
			Identity identity,
			IAnalytics analytics,
			WorkingTimerApp.Core.BaseConfig config)
		{
			_identity = identity;
			_analytics = analytics;
			_config = config;
		}

		public async Task<ApiResult<AuthData>> RefreshToken()
		{
			if (_identity.IsSignInAsExternal())
			{
				string signInProviderAccessToken = _identity.GetUserSignInProviderAccessToken();
				string signInProvider = _identity.GetUserSignInProvider();
				// No network call is made for google; the result carries a new, empty AuthData.
				if (signInProvider == "google")
				{
					return new ApiResult<AuthData>(new AuthData(), "");
				}
				return await SignInExternalApiCall.SignInExternal(
					_config,
					signInProviderAccessToken,
					_identity.GetExternalTokenSecret(),
					signInProvider);
			}
			// The endpoint is RefreshIdentityUrl followed by BaseConfig.TOKEN_ENDPOINT, with the
			// client key and secret taken from config.
			var refreshRequest = new RefreshTokenRequest { Address = _config.RefreshIdentityUrl + BaseConfig.TOKEN_ENDPOINT, ClientId = _config.ClientKey, ClientSecret = _config.ClientSecret };

			try
			{
				refreshRequest.RefreshToken = _identity.GetUserRefreshToken();
				var response = await _httpClient.RequestRefreshTokenAsync(refreshRequest);
				// Exception and HTTP failures return null. Other errors, such as a rejected
				// refresh token, fall through with IsError set.
				if (response.ErrorType == ResponseErrorType.Exception || response.ErrorType == ResponseErrorType.Http)
				{
					return null;
				}
				// Email is copied from the stored last email. AccessTokenExpiration takes
				// ExpiresIn, the token lifetime in seconds.
				return new ApiResult<AuthData>(
					!response.IsError
						? new AuthData
						{
							AccessToken = response.AccessToken,
							RefreshToken = response.RefreshToken,
							Email = _identity.GetLastEmail(),
							AccessTokenExpiration = response.ExpiresIn
						}
						: null,
					"");
			}
			catch (Exception e)
			{
				// Exceptions, including any thrown while reading the stored refresh token, are
				// tracked and also end in null.
				_analytics.TrackException(e);
			}
			return null;
		}
	}
}
