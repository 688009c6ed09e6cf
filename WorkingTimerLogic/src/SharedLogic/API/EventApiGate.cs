/*
 * Moves domain events between the local EventStore and the backend. Publishing posts a batch of
 * events and, when the server reports no errors, marks them as server-synced in the store.
 * Fetching asks the server for the events after the last synced one. Both go through
 * ApiCallWrapper.MakeApiCall with a private worker that returns an (ApiCallStatus, value) pair,
 * plus the count 3 and the flag true. One static HttpClient with a 120-second timeout serves all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.Stores;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using LorneVex.Core.Mobile.Interfaces;

using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedModels.Models;
using WorkingTimerApp.Core;

namespace WorkingTimer.SharedLogic.API
{
	public class EventApiGate : IEventApiGate
	{
		/// <summary>
		/// The first constructor call creates this client with that call's handler provider.
		/// </summary>
		private static HttpClient _client;

		private readonly IAnalytics _analytics;
		private readonly Identity _identity;
		private readonly EventStore _store;
		private readonly IMetadataProvider _metadataProvider;
		private readonly ApiCallWrapper _apiCallWrapper;
		private readonly WorkingTimerApp.Core.BaseConfig _config;

		public EventApiGate(
			EventStore store, 
			Identity identity, 
			IAnalytics analytics,
			IMetadataProvider metadataProvider,
			ApiCallWrapper apiCallWrapper,
			IHttpClientHandlerProvider httpHandlerProvider,
			WorkingTimerApp.Core.BaseConfig config)
		{
			_store = store;
			_analytics = analytics;
			_identity = identity;
			_apiCallWrapper = apiCallWrapper;
			_config = config;
			_metadataProvider = metadataProvider;

			if (_client == null)
			{
				_client = new HttpClient(httpHandlerProvider.Provide())
				{
					Timeout = TimeSpan.FromSeconds(120)
				};
			}
		}

		[Obsolete("Use Azure service bus")]
		public Task<bool> PublishEvents(IEnumerable<EventDbModel> models)
		{
			return _apiCallWrapper.MakeApiCall(
				() => PublishEventsInternal(models),
				3,
				true);
		}

		/// <summary>
		/// Wraps a single event in a one-element list and sends it through the same batch path.
		/// </summary>
		public Task<bool> PublishEvent(EventDbModel model)
		{
			var models = new List<EventDbModel>();
			models.Add(model);
			return PublishEvents(models);
		}

		/// <summary>
		/// The local events not yet on the server.
		/// </summary>
		public async Task<List<EventDbModel>> GetLastEvents() => (await _store.GetServerUnsync()).ToList();

		public async Task<List<EventDbModel>> GetRemoteEvents()
		{
			// Anonymous users get an empty list, and no request is made.
			if (!_identity.IsSignInAnonymous())
			{
				return await _apiCallWrapper.MakeApiCall(
					GetRemoteEventsInternal,
					3,
					true);
			}
			return new List<EventDbModel>();
		}

		async Task<(ApiCallStatus, bool)> PublishEventsInternal(IEnumerable<EventDbModel> models)
		{
			// An empty or null batch counts as success without a request, so callers can pass an
			// empty unsynced set.
			if (models == null || !models.Any())
			{
				return (ApiCallStatus.OK, true);
			}

			var content = new StringContent(
				JsonConvert.SerializeObject(models),
				Encoding.UTF8,
				"application/json");

			try
			{
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, _config.NewApiUrl + "api/events");
				req.Content = content;
				// Unlike CqrsApiGate, this sets the bearer token whether or not the user is
				// anonymous.
				req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());

				var response = await _client.SendAsync(req);

				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return (ApiCallStatus.Unauthorized, false);
				}

				if (response.IsSuccessStatusCode)
				{
					
					var str = await response.Content.ReadAsStringAsync();
					var resp = JsonConvert.DeserializeObject<EventsSyncResponse>(str);
					// All events in the batch are marked synced only when the server reports no
					// errors. If any error is listed, none are marked, and the error messages go
					// to analytics instead.
					if (!resp.Errors.Any())
					{
						// The ids are passed in timestamp order, oldest first.
						var ids = models.OrderBy(x => x.Timestamp)
							.Select(i => i.EventId)
							.ToArray();
						await _store.MarkEventsAsServerSync(ids);
					}
					else
					{
						_analytics.TrackEvent(
							"EventStoreIssue", 
							"events",
							JsonConvert.SerializeObject(resp.Errors.Select(x => x.Message).ToArray()));
					}

					// A 2xx response counts as OK even when the server listed errors, so the
					// wrapper sees success either way.
					return (ApiCallStatus.OK, true);
				}

			}
			catch (Exception e)
			{
				_analytics.TrackException(e);
			}
			
			return (ApiCallStatus.Failed, false);
		}

		private async Task<(ApiCallStatus, List<EventDbModel>)> GetRemoteEventsInternal()
		{
			// The last synced event sets the server cursor. If there is none, lastEventId is null
			// and the query string becomes "lastEventId=&appversion=...".
			var latestEvent = await _store.GetLastSyncedEvent();
			string lastEventId = latestEvent?.EventId;
			// For a snapshot, the cursor is the LastEventId property in its JSON data rather than
			// the snapshot's own EventId.
			if (latestEvent?.EntityType == "snapshot")
			{
				lastEventId = (string)(latestEvent.Data as JObject).Property("LastEventId");
			}

			// This worker has no catch, so exceptions from the store, the request or parsing
			// propagate into the wrapper.
			var url = _config.NewApiUrl + "api/events/get-by-event";
			string reqUrl = $"{url}?lastEventId={lastEventId}&appversion={_metadataProvider.Provide().AppVersionCode}";
			HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, reqUrl);

			req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());

			var response = await _client.SendAsync(req);

			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				return (ApiCallStatus.Unauthorized, null);
			}

			if (response.IsSuccessStatusCode)
			{
				var str = await response.Content.ReadAsStringAsync();
				// The body is a JSON array of events. A 401 returns Unauthorized with null data,
				// and any other failure returns Failed with null.
				var resp = JsonConvert.DeserializeObject<List<EventDbModel>>(str);
				return (ApiCallStatus.OK, resp);
			}

			return (ApiCallStatus.Failed, null);
		}
	}
}
