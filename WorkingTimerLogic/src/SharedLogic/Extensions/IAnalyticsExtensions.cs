/*
 * Wraps IAnalytics.TrackEvent with fixed categories: UX events go under "UX", and backend and
 * API-failure events go under "Backend".
 */
using LorneVex.Core.Mobile.Interfaces;

namespace WorkingTimer.SharedLogic.Extensions
{
    public static class IAnalyticsExtensions
    {
        public static void TrackUXEvent(this IAnalytics analytics, string eventName, string data)
        {
            analytics.TrackEvent(eventName, "UX", data);
        }

        public static void TrackApiFailure(this IAnalytics analytics, string url, string @params, int code, string response)
        {
            // For url /x, params a=1, code 500 and response err, the data is "url: /x, params:a=1,
            // code: 500, response:err".
            analytics.TrackBackendEvent("API failure", $"url: {url}, params:{@params}, code: {code}, response:{response}");
        }

        public static void TrackBackendEvent(this IAnalytics analytics, string eventName, string data)
        {
            analytics.TrackEvent(eventName, "Backend", data);
        }
    }
}
