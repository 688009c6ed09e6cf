/*
 * Coordinates sign-in state for the app by calling IdentityServerApiGate for each server operation
 * and then recording the outcome in SpecterIdentity, which holds tokens, provider data and the
 * account. Password, Facebook, Google and Twitter sign-ins store tokens only on success. Sign-out
 * clears local data only when revocation reports no error, and TryRefreshToken renews tokens
 * before they lapse. Anonymous mode marks the user as signed in without any token.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using LorneVex.Core.Mobile.Observables;

namespace LorneVex.Core.Mobile.Auth
{
	public class IdentityService
	{
		private SpecterIdentity _identity;

		private IdentityServerApiGate _apiGate;

		private IFacebookConnection _facebookConnection;

		private readonly IAnalytics _analytics;

		private readonly AccountUnauthorizedObservable _unauthObs;

		public IdentityService(
			SpecterIdentity identity,
			IdentityServerApiGate apiGate,
			IFacebookConnection facebookConnection,
			IAnalytics analytics,
			AccountUnauthorizedObservable unauthObs)
		{
			_apiGate = apiGate;
			_identity = identity;
			_facebookConnection = facebookConnection;
			_analytics = analytics;
			_unauthObs = unauthObs;
		}

		/// <summary>
		/// Anonymous mode counts as signed in. Otherwise a null token makes the lifted comparison
		/// false, and so does an empty one.
		/// </summary>
		public bool IsSignIn()
		{
			if (_identity.IsSignInAnonymous())
			{
				return true;
			}
			return _identity.GetUserAccessToken()?.Length > 0;
		}

		/// <summary>
		/// Returns null on success, because the data constructor never sets Error, or the error
		/// text on failure.
		/// </summary>
		public async Task<string> SignIn(string email, string password)
		{
			var response = await _apiGate.SignIn(email, password);
			if (response.IsOk)
			{
				if (string.IsNullOrWhiteSpace(response.Data.Email))
				{
					response.Data.Email = email;
				}
				_identity.SaveUserAuthData(response.Data);
				_identity.ClearUserProviderData();
			}
			return response.Error;
		}

		/// <summary>
		/// Sign In With Facebook
		/// </summary>
		public async Task<ApiResult<AuthData>> SignInWithFacebook(string accessToken)
		{
			// The user info fallback runs whether or not the sign-in succeeded, and only when no
			// profile could be restored locally.
			var result = await _apiGate.SignInWithFacebook(accessToken);
			if (result.IsOk)
			{
				_identity.SaveUserProviderData("facebook", accessToken);
				_identity.SaveUserAuthData(result.Data);
			}
			if (!_identity.RestoreUserProfile())
			{
				await LoadUserInfo();
			}
			return result;
		}

		public async Task<ApiResult<AuthData>> SignInWithGoogle(string idToken)
		{
			var response = await _apiGate.SignInWithGoogle(idToken);
			if (response.IsOk)
			{
				_identity.SaveUserProviderData("google", idToken);
				_identity.SaveUserAuthData(response.Data);
			}
			return response;
		}

		public async Task<ApiResult<AuthData>> SignInWithTwitter(string accessToken, string tokenSecrete)
		{
			var response = await _apiGate.SignInWithTwitter(accessToken, tokenSecrete);
			if (response.IsOk)
			{
				// Stores the provider with no token, unlike Facebook and Google.
				_identity.SaveUserProviderData("twitter", null);
				_identity.SaveUserAuthData(response.Data);
			}
			return response;
		}

		/// <summary>
		/// On success the local account is built from the submitted fields, not from the UserModel
		/// the server returned.
		/// </summary>
		public async Task<ApiResult<UserModel>> SignUp(SignUpModel data)
		{
			var response = await _apiGate.SignUp(data);
			if (response.IsOk)
			{
				var user = new IdentityUser
				{
					FirstName = data.FirstName,
					LastName = data.LastName,
					Email = data.Email,
				};
				_identity.Account = user;
			}
			return response;
		}

		/// <summary>
		/// Sign-in as anonymous for a period when no network is available, then re-login later
		/// </summary>
		public void SignInAnonymous()
		{
			_identity.SetSignInAnonym();
		}

		/// <summary>
		/// Analytics is tracked first, and anonymous users skip server revocation. Facebook logout
		/// runs even when revocation failed, but local data is cleared and Account reset only on an
		/// empty result. A rejected revocation therefore leaves the user signed in locally and
		/// returns its reason.
		/// </summary>
		public async Task<string> SignOut()
		{
			_analytics.TrackSignOut();

			string result = string.Empty;

			if (!_identity.IsSignInAnonymous()) 
			{
				result = await _apiGate.SignOut();
			}

			if (_identity.IsSignInAsExternal()
				&& _identity.GetUserSignInProvider() == "facebook")
			{
				await _facebookConnection.LogOut();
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

			if (user != null)
			{
				_identity.SetUserInfoData(user);
			}
			return user;
		}

		public Task<ApiResult<bool?>> ForgotPassRequest(string email)
		{
			return _apiGate.ForgotPassRequest(email);
		}

		/// <summary>
		/// Try refresh access token
		/// </summary>
		/// <returns>False if failed, True if token is valid (old or new)</returns>
		public async Task<bool?> TryRefreshToken()
		{
			// External sign-ins always return true. For Facebook the SDK token is refreshed and,
			// when a token is available, the server sign-in is repeated with it; exceptions are
			// only tracked. Other providers are not refreshed here.
			if (_identity.IsSignInAsExternal())
			{
				if (_identity.GetUserSignInProvider() == "facebook")
				{
					_facebookConnection.RefreshCurrentAccessTokenAsync();
					try
					{
						var accessToken = await _facebookConnection.GetCurrentAccessToken();
						if (!string.IsNullOrEmpty(accessToken))
						{
							await SignInWithFacebook(accessToken);
						}
					}
					catch (Exception ex)
					{
						_analytics.TrackException(ex);
					}
				}
				return true;
			}

			var dt = _identity.GetAccessTokenExpiration();
			// A null expiry returns false without contacting the server.
			if (dt == null)
			{
				return false;
			}
			// Refreshes when the expiry is less than a day away or has already passed. For
			// example, it refreshes when the expiry is 5 hours ago, but not when it is 2 days ahead.
			if (dt.Value.Subtract(DateTimeOffset.Now).TotalDays < 1)
			{
				var ret = await _apiGate.RefreshToken();
				// ret is null for HTTP, network and exception failures, so the null-conditional
				// comparison treats those as failures as well.
				if (ret?.IsOk == true)
				{
					_identity.SaveUserAuthData(ret.Data);
				}
				else
				{
					return false;
				}
			}

			return true;
		}
	}
}
