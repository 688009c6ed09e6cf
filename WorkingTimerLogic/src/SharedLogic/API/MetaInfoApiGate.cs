/*
 * Sends metadata reads and a debug-data post to the backend over one static HttpClient. Each
 * public method hands its private Internal counterpart to ApiCallWrapper.MakeApiCall with 3 and a
 * flag, and the Internal method returns a status paired with a value. Exceptions in an Internal
 * method are sent to analytics and turned into a Failed status instead of being thrown. Only the
 * any-data check looks for a 401 and reports it as Unauthorized; the other three requests treat a
 * 401 like any other failure.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Models;

namespace WorkingTimer.SharedLogic.API
{
	/// <summary>
	/// Reads metadata from the backend and sends debug data; only the any-data check is
	/// authenticated.
	/// </summary>
	public class MetaInfoApiGate
	{
		/// <summary>
		/// Shared by every instance, so the handler and 120 second timeout from the first
		/// constructor apply to all later ones.
		/// </summary>
		static HttpClient _client;
		private readonly Identity _identity;
		private readonly IAnalytics _analytics;
		private readonly ApiCallWrapper _apiCallWrapper;
		private readonly WorkingTimerApp.Core.BaseConfig _config;

		public MetaInfoApiGate(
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
				_client = new HttpClient(httpHandlerProvider.Provide()) {
					Timeout = TimeSpan.FromSeconds(120)
				};
			}
		}

		/// <summary>
		/// This is the only method here that passes true as the wrapper's last argument; the other
		/// three pass false.
		/// </summary>
		public Task<bool> HasUserAnyData()
		{
			return _apiCallWrapper.MakeApiCall(
				HasUserAnyDataInternal,
				3,
				true);
		}

		public Task<int[]> GetHolidays(int year, int month, string countryCode)
		{
			return _apiCallWrapper.MakeApiCall(
				() => GetHolidaysInternal(year, month, countryCode),
				3,
				false);
		}

		public Task<WhatsNew> GetWhatsNewLink(string platform, string lang)
		{
			return _apiCallWrapper.MakeApiCall(
				() => GetWhatsNewLinkInternal(platform, lang),
				3,
				false);
		}

		public Task<int> SendDataToDeveloper(string data)
		{
			return _apiCallWrapper.MakeApiCall(
				() => SendDataToDeveloperInternal(data),
				3,
				false);
		}

		/// <summary>
		/// Gives OK with the parsed flag, Unauthorized with true, or Failed with true after an
		/// exception or any other non-success status.
		/// </summary>
		private async Task<(ApiCallStatus, bool)> HasUserAnyDataInternal()
		{
			try
			{
				// AppPart is read from the Identity type itself, not from the injected _identity
				// instance.
				string appPart = Identity.AppPart;
				// An empty AppPart leaves the route without a trailing segment, e.g.
				// api/metainfo/user/any-data versus api/metainfo/user/any-data/x.
				var reqUrl = $"{_config.NewApiUrl}api/metainfo/user/any-data{(string.IsNullOrEmpty(appPart) ? string.Empty : "/" + appPart)}";
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, reqUrl);

				req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());

				var response = await _client.SendAsync(req);

				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					// On 401 and on failure, this method assumes the user does have data.
					return (ApiCallStatus.Unauthorized, true);
				}

				if (response.IsSuccessStatusCode)
				{
					var str = await response.Content.ReadAsStringAsync();
					// Only the exact body text "true" counts; any other body, including "True" or
					// quoted JSON, gives false.
					return (ApiCallStatus.OK, str == "true");
				}
			}
			catch (Exception e)
			{
				_analytics.TrackException(e);
			}
			return (ApiCallStatus.Failed, true);
		}

		/// <summary>
		/// No bearer header is set, and the month is sent unchecked, so a value such as 13 reaches
		/// the server as month=13.
		/// </summary>
		private async Task<(ApiCallStatus, int[])> GetHolidaysInternal(int year, int month, string countryCode)
		{
			try
			{
				// countryCode is inserted unescaped; a null value leaves countryCode= empty.
				var reqUrl = $"{_config.NewApiUrl}api/metainfo/holidays?year={year}&month={month}&countryCode={countryCode}";
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, reqUrl);

				var response = await _client.SendAsync(req);

				if (response.IsSuccessStatusCode)
				{
					var str = await response.Content.ReadAsStringAsync();
					// The body must be a JSON array of integers, e.g. "[1,15]" gives {1, 15}; a
					// body of "null" gives OK with a null array.
					return (ApiCallStatus.OK, JsonConvert.DeserializeObject<int[]>(str));
				}
			}
			catch (Exception e)
			{
				_analytics.TrackException(e);
			}
			// A null array here matches the null that a "null" body gives, so only the status
			// tells the two apart.
			return (ApiCallStatus.Failed, null);
		}


		private async Task<(ApiCallStatus, WhatsNew)> GetWhatsNewLinkInternal(string platform, string lang)
		{
			try
			{
				// The platform and language values are concatenated into the URL without escaping.
				var reqUrl = $"{_config.NewApiUrl}api/metainfo/whatsnew?platform=" + platform + "&lang=" + lang;
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, reqUrl);

				var response = await _client.SendAsync(req);

				if (response.IsSuccessStatusCode)
				{
					var str = await response.Content.ReadAsStringAsync();
					// A body of "null" gives OK with a null WhatsNew, the same value as the Failed
					// case.
					return (ApiCallStatus.OK, JsonConvert.DeserializeObject<WhatsNew>(str));
				}
			}
			catch (Exception e)
			{
				_analytics.TrackException(e);
			}
			return (ApiCallStatus.Failed, null);
		}

		/// <summary>
		/// No bearer header is set, so this post goes out unauthenticated.
		/// </summary>
		private async Task<(ApiCallStatus, int)> SendDataToDeveloperInternal(string data)
		{
			try
			{
				// The raw text is wrapped as a JSON object with a single Data property.
				data = JsonConvert.SerializeObject(new { Data = data });
				StringContent content = new StringContent(data, Encoding.UTF8, "application/json");
				var reqUrl = $"{_config.NewApiUrl}api/metainfo/debug-data";
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, reqUrl);
				req.Content = content;

				var response = await _client.SendAsync(req);

				if (response.IsSuccessStatusCode)
				{
					// The response body is read and then discarded.
					await response.Content.ReadAsStringAsync();
					// The int result carries no information and is always 0.
					return (ApiCallStatus.OK, 0);
				}
			}
			catch (Exception e)
			{
				_analytics.TrackException(e);
			}
			return (ApiCallStatus.Failed, 0);
		}
	}
}
