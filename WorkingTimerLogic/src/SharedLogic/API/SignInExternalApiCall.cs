/*
 * Exchanges a third-party provider's access token for this app's tokens through an OAuth token
 * request to the external identity endpoint. It returns either AuthData or the HTTP error reason,
 * and uses its own static HttpClient rather than the gates' shared client.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;
using LorneVex.Core.Mobile.Models;
using WorkingTimerApp.Core;

namespace WorkingTimer.SharedLogic.API
{
	public static class SignInExternalApiCall
	{
		private static readonly HttpClient _httpClient = new HttpClient();

		public static async Task<ApiResult<AuthData>> SignInExternal(BaseConfig config, string accessToken,
			string tokenSecret, string provider, UserModel user = null)
		{
			// The client id and secret go in the Authorization header, not in the form body.
			var tokenRequest = new TokenRequest { Address = config.ExternalIdentityUrl + BaseConfig.TOKEN_ENDPOINT,
				ClientId = config.ClientKeyExt, ClientSecret = config.ClientSecretExt, ClientCredentialStyle = ClientCredentialStyle.AuthorizationHeader };

			// A null user sends empty first-name, last-name and email fields.
			var fields = new Dictionary<string, string>
			{
				{ "scope", config.AuthScopes },
				{ "access_token", accessToken },
				{ "token_secret", tokenSecret },
				{ "firstName", user?.FirstName ?? string.Empty },
				{ "lastName", user?.LastName ?? string.Empty },
				{ "email", user?.Email ?? string.Empty }
			};

			// The provider name is sent as the grant type.
			tokenRequest.GrantType = provider;
			tokenRequest.Parameters = fields;
			var tokenResponse = await _httpClient.RequestTokenAsync(tokenRequest);

			if (tokenResponse.IsError)
			{
				// Only the HTTP error reason is passed on to the caller.
				return new ApiResult<AuthData>(tokenResponse.HttpErrorReason);
			}

			// ExpiresIn is a lifetime in seconds taken from the response, not an absolute time.
			return new ApiResult<AuthData>(new AuthData
			{
				AccessToken = tokenResponse.AccessToken,
				RefreshToken = tokenResponse.RefreshToken,
				AccessTokenExpiration = tokenResponse.ExpiresIn
			}, "");
		}
	}
}
