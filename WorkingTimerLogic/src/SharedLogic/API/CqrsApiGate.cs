/*
 * Sends CQRS commands and queries to the backend as JSON POST requests. Each public method passes
 * a closure over its private worker to ApiCallWrapper.MakeApiCall, together with the count 3 and a
 * flag that is true for non-anonymous users. The worker returns an (ApiCallStatus, value) pair,
 * and the wrapper turns it into the plain result. All instances share one static HttpClient.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using WorkingTimer.SharedLogic.Interfaces;

using Newtonsoft.Json;

using LorneVex.Core.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimerApp.Core;

namespace WorkingTimer.SharedLogic.API
{
	public class CqrsApiGate
	{
		/// <summary>
		/// Shared by all instances. The first constructor call builds it with that call's handler
		/// provider, and providers passed to later calls are not used for it.
		/// </summary>
		private static HttpClient _client;

		private readonly Identity _identity;
		private readonly IAnalytics _analytics;
		private readonly ApiCallWrapper _apiCallWrapper;
		private readonly WorkingTimerApp.Core.BaseConfig _config;

		public CqrsApiGate(
			Identity identity, 
			IAnalytics analytics,
			ApiCallWrapper apiCallWrapper,
			IHttpClientHandlerProvider httpHandlerProvider,
			WorkingTimerApp.Core.BaseConfig config)
		{
			_identity = identity;
			_analytics = analytics;
			_apiCallWrapper = apiCallWrapper;
			_config = config;

			if (_client == null)
			{
				// Every request through this client has a 120-second timeout.
				_client = new HttpClient(httpHandlerProvider.Provide())
				{
					Timeout = TimeSpan.FromSeconds(120)
				};
			}
		}

		/// <summary>
		/// The worker yields true only for a 2xx response.
		/// </summary>
		public Task<bool> SendCommand<TCommand>(TCommand command)
			where TCommand : ICommand
		{
			return _apiCallWrapper.MakeApiCall(
				() => SendCommandInternal(command),
				3,
				!_identity.IsSignInAnonymous());
		}

		/// <summary>
		/// The worker yields the deserialized body on a 2xx response and default(TResult)
		/// otherwise.
		/// </summary>
		public Task<TResult> SendQuery<TQuery, TResult>(TQuery query) 
			where TQuery : IQuery
		{
			return _apiCallWrapper.MakeApiCall(
				() => SendQueryInternal<TQuery, TResult>(query),
				3,
				!_identity.IsSignInAnonymous());
		}

		async Task<(ApiCallStatus, bool)> SendCommandInternal<TCommand>(TCommand command)
			where TCommand : ICommand
		{
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(command),
				Encoding.UTF8,
				"application/json");

			try
			{	
				// The route uses the runtime type name of the command, not TCommand. For example,
				// a command object of type StartShift posts to NewApiUrl +
				// "api/cqrs/command/StartShift".
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, _config.NewApiUrl + "api/cqrs/command/" + command.GetType().Name);
				req.Content = content;

				// Anonymous users send no Authorization header. Everyone else sends their access
				// token as a bearer token.
				if (!_identity.IsSignInAnonymous())
				{
					req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());
				}

				var response = await _client.SendAsync(req);

				// A 401 is reported apart from other failures, so the wrapper receives
				// ApiCallStatus.Unauthorized.
				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return (ApiCallStatus.Unauthorized, false);
				}

				return response.IsSuccessStatusCode
					? (ApiCallStatus.OK, true) 
					: (ApiCallStatus.Failed, false);
			}
			catch (Exception e)
			{
				// Exceptions from building or sending the request are tracked and end in the
				// Failed result below rather than propagating.
				_analytics.TrackException(e);
			}
			return (ApiCallStatus.Failed, false);
		}

		async Task<(ApiCallStatus, TResult)> SendQueryInternal<TQuery, TResult>(TQuery query)
			where TQuery : IQuery
		{
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(query),
				Encoding.UTF8,
				"application/json");

			try
			{
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, _config.NewApiUrl + "api/cqrs/query/" + query.GetType().Name);
				req.Content = content;
				if (!_identity.IsSignInAnonymous())
				{
					req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());
				}

				var response = await _client.SendAsync(req);

				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return (ApiCallStatus.Unauthorized, default(TResult));
				}

				// Any other non-success status skips this block and reaches the Failed result with
				// default(TResult), which is null for reference types.
				if (response.IsSuccessStatusCode)
				{
					// The body is parsed as JSON into TResult. A parse exception is caught below
					// and tracked.
					var str = await response.Content.ReadAsStringAsync();
					return (
						ApiCallStatus.OK,
						JsonConvert.DeserializeObject<TResult>(str));
				}
			}
			catch (Exception e)
			{
				_analytics.TrackException(e);
			}
			return (ApiCallStatus.Failed, default(TResult));
		}
	}
}
