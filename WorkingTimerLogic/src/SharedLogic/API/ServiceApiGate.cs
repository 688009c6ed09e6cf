/*
 * Sends feedback and fetches a service bus access key over HTTP. Each public method hands a
 * private worker to ApiCallWrapper.MakeApiCall, along with a flag saying whether the access token
 * should be checked. The worker returns an ApiCallStatus paired with a value, and the wrapper's
 * task yields a value of that type. Both workers share one static HttpClient, build their URL from
 * BaseConfig, attach the user's bearer token, map HTTP 401 to Unauthorized, and report caught
 * exceptions to analytics before returning Failed.
 */
using IdentityModel.Client;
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
using WorkingTimerApp.Core;

namespace WorkingTimer.SharedLogic.API
{
	public class ServiceApiGate
	{
		/// <summary>
		/// Shared by every instance and created only by the first constructor call, so handler
		/// providers passed to later instances are never used.
		/// </summary>
		private static HttpClient _client;
		private readonly Identity _identity;
		private readonly IAnalytics _analytics;
		private readonly ApiCallWrapper _apiCallWrapper;
		private readonly BaseConfig _config;

		private const string JSON_MIME = "application/json";


		public ServiceApiGate(Identity identity, IAnalytics analytics, ApiCallWrapper apiCallWrapper,
			IHttpClientHandlerProvider httpHandlerProvider, BaseConfig config)
		{
			_identity = identity;
			_analytics = analytics;
			_apiCallWrapper = apiCallWrapper;
			_config = config;

			if (_client is null)
			{
				var handler = httpHandlerProvider.Provide();
				
				// The 120-second timeout applies to every request sent through the shared client.
				_client = new HttpClient(handler)
				{
					Timeout = TimeSpan.FromSeconds(120)
				};
			}
		}

		public Task<bool?> SendFeedback(FeedbackCommand command)
		{
			// No token check is requested, yet the worker still sends whatever bearer token the
			// identity holds.
			return _apiCallWrapper.MakeApiCall(() => SendFeedbackInternal(command), checkAccessToken: false);
		}

		public Task<ServiceBusAccessKey> GetServiceBusAccessKey()
		{
			return _apiCallWrapper.MakeApiCall(GetServiceBusAccessKeyInternal, checkAccessToken : true);
		}

		private async Task<(ApiCallStatus, ServiceBusAccessKey)> GetServiceBusAccessKeyInternal()
		{
			try
			{
				var requestUrl = _config.RealtimeApiUrl + "identity/access";

				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, requestUrl);
				req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());
				var response = await _client.SendAsync(req);

				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
				{
					return (ApiCallStatus.Unauthorized, null);
				}

				// Any other non-success status skips this block and ends as Failed with a null
				// key.
				if (response.IsSuccessStatusCode)
				{
					var responseJson = await response.Content.ReadAsStringAsync();
					var result = JsonConvert.DeserializeObject<ServiceBusAccessKey>(responseJson);

					return (ApiCallStatus.OK, result);
				}
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
			}

			return (ApiCallStatus.Failed, null);
		}

		private async Task<(ApiCallStatus, bool?)> SendFeedbackInternal(FeedbackCommand command)
		{
			try
			{
				var content = new StringContent(JsonConvert.SerializeObject(command),
					Encoding.UTF8, JSON_MIME);

				var request = new HttpRequestMessage(HttpMethod.Post, _config.NewApiUrl + "api/service/feedback")
				{
					Content = content
				};

				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());

				var response = await _client.SendAsync(request);

				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
				{
					return (ApiCallStatus.Unauthorized, null);
				}

				// For a response other than 401, a 2xx code gives OK with true and anything else
				// gives Failed with false.
				return (response.IsSuccessStatusCode ? ApiCallStatus.OK : ApiCallStatus.Failed, response.IsSuccessStatusCode);
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
			}

			// Reached only after a caught exception; the value is false here, unlike the null
			// returned for a 401.
			return (ApiCallStatus.Failed, false);
		}
	}
}
