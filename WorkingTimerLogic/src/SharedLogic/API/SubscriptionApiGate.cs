/*
 * Saves and reads the user's subscription info over HTTP. The public methods hand private workers
 * to ApiCallWrapper.MakeApiCall and choose the token-check flag from the caller's sign-in state.
 * Each worker returns an ApiCallStatus with a value, shares one static HttpClient, maps HTTP 401
 * to Unauthorized, and reports caught exceptions to analytics. Reads support anonymous sign-in by
 * sending a token in the query string instead of a bearer header.
 */
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Commands;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core;

namespace WorkingTimer.SharedLogic.API
{
	public class SubscriptionApiGate
	{
		/// <summary>
		/// Static and created only by the first constructor call, so the first handler provider and
		/// the 120-second timeout hold for all instances.
		/// </summary>
		private static HttpClient _client;
		private readonly Identity _identity;
		private readonly IAnalytics _analytics;
		private readonly ApiCallWrapper _apiCallWrapper;
		private readonly BaseConfig _config;

		public SubscriptionApiGate(Identity identity, IAnalytics analytics, ApiCallWrapper apiCallWrapper,
			IHttpClientHandlerProvider httpHandlerProvider, BaseConfig config)
		{
			_identity = identity;
			_analytics = analytics;
			_apiCallWrapper = apiCallWrapper;
			_config = config;

			if (_client is null)
			{
				var handler = httpHandlerProvider.Provide();

				_client = new HttpClient(handler)
				{
					Timeout = TimeSpan.FromSeconds(120)
				};
			}
		}

		public Task<bool> SaveSubscriptionInfo(SubscriptionInfo info, bool isNotAnonym)
		{
			// isNotAnonym only decides the token check; the worker attaches a bearer header either
			// way.
			return _apiCallWrapper.MakeApiCall(() => SaveSubscriptionInfoInternal(info), checkAccessToken: isNotAnonym);
		}

		public Task<SubscriptionInfo> CheckSubscription(Guid? anonymToken = null)
		{
			// The token is checked only when no non-empty anonymous token is given:
			// CheckSubscription() checks it, while CheckSubscription(someGuid) does not.
			return _apiCallWrapper.MakeApiCall(() => CheckSubscriptionInternal(anonymToken), checkAccessToken:  anonymToken is null || anonymToken == Guid.Empty);
		}

		private async Task<(ApiCallStatus, bool)> SaveSubscriptionInfoInternal(SubscriptionInfo info)
		{
			// Serialization runs before the try, so an exception thrown here is not tracked and
			// reaches the caller.
			var content = new StringContent(JsonConvert.SerializeObject(info), Encoding.UTF8, "application/json");

			try
			{
				var request = new HttpRequestMessage(HttpMethod.Post, _config.NewApiUrl + "api/subscription")
				{
					Content = content
				};

				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());

				var response = await _client.SendAsync(request);

				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
				{
					return (ApiCallStatus.Unauthorized, false);
				}

				// A 2xx code gives OK with true; any other code except 401 gives Failed with
				// false.
				return (response.IsSuccessStatusCode ? ApiCallStatus.OK : ApiCallStatus.Failed, response.IsSuccessStatusCode);
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
			}

			return (ApiCallStatus.Failed, false);
		}

		private async Task<(ApiCallStatus, SubscriptionInfo)> CheckSubscriptionInternal(Guid? anonymToken = null)
		{
			try
			{
				var isAnonymSignIn = _identity.IsSignInAnonymous();

				// An anonymous user without a usable token gets OK with null, and no request is
				// sent.
				if (isAnonymSignIn && (anonymToken is null || anonymToken == Guid.Empty))
				{
					return (ApiCallStatus.OK, null);
				}

				var requestUrl = _config.NewApiUrl + "api/subscription";

				// For example, an anonymous user with a token gets NewApiUrl +
				// "api/subscription/anonym?token=" followed by the Guid in its default hyphenated
				// form. A signed-in user's anonymToken is ignored.
				if (isAnonymSignIn)
				{
					requestUrl += $"/anonym?token={anonymToken}";
				}

				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, requestUrl);

				// Anonymous requests carry no Authorization header, because the query token
				// identifies them.
				if (isAnonymSignIn is false)
				{
					req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());
				}

				var response = await _client.SendAsync(req);

				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
				{
					return (ApiCallStatus.Unauthorized, null);
				}

				// Other non-success codes fall through to Failed with null.
				if (response.IsSuccessStatusCode)
				{
					var responseJson = await response.Content.ReadAsStringAsync();
					var result = JsonConvert.DeserializeObject<SubscriptionInfo>(responseJson);

					return (ApiCallStatus.OK, result);
				}
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
			}

			return (ApiCallStatus.Failed, null);
		}
	}
}
