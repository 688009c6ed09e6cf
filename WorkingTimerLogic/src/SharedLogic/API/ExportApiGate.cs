/*
 * Posts export data to the backend's Excel export endpoint and reports any error text.
 * ExportWorkReport passes its worker to ApiCallWrapper.MakeApiCall with the count 3 and the flag
 * false. The worker yields an empty string on success and error text otherwise. The static
 * HttpClient here keeps HttpClient's default timeout and is created by the first constructor call.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.API
{
	public class ExportApiGate
	{
		const string RQ_EXPORT_EXCEL_INNER = "api/export/excel";
		const string JSON_MIME = "application/json";

		static HttpClient _httpClient;
		private readonly IAnalytics _analytics;
		private readonly ApiCallWrapper _apiCallWrapper;
		private readonly WorkingTimerApp.Core.BaseConfig _config;

		public ExportApiGate(
			IAnalytics analytics,
			ApiCallWrapper apiCallWrapper,
			IHttpClientHandlerProvider httpHandlerProvider,
			WorkingTimerApp.Core.BaseConfig config)
		{
			_analytics = analytics;
			_apiCallWrapper = apiCallWrapper;
			_config = config;
			if (_httpClient == null)
			{
				_httpClient = new HttpClient(httpHandlerProvider.Provide());
			}
		}

		public Task<string> ExportWorkReport(ExportModel data)
		{
			return _apiCallWrapper.MakeApiCall(
				() => ExportWorkReportInternal(data),
				3,
				false);
		}
		
		async Task<(ApiCallStatus, string)> ExportWorkReportInternal(ExportModel data)
		{
			try
			{
				StringContent content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, JSON_MIME);
				string rqUrl = _config.NewApiUrl + RQ_EXPORT_EXCEL_INNER;

				var response = await _httpClient.PostAsync(rqUrl, content);

				// Success yields an empty string, so any non-empty result marks a failure. No
				// Authorization header is sent, and a 401 is handled like any other failure.
				if (response.IsSuccessStatusCode)
				{
					return (ApiCallStatus.OK, string.Empty);
				}

				var str = await response.Content.ReadAsStringAsync();
				// An empty error body is replaced with "<error>", so a failure never yields an
				// empty string.
				if (string.IsNullOrEmpty(str))
				{
					str = "<error>";
				}

				return (ApiCallStatus.Failed, str);
			}
			catch (Exception e)
			{
				_analytics.TrackException(e);
			}
			// Exceptions are tracked and also yield "<error>".
			return (ApiCallStatus.Failed, "<error>");
		}
	}
}
