/*
 * Base for API clients that call authorized JSON endpoints. GetWithAuth builds a query string,
 * attaches the stored access token as a Bearer header and deserializes a success body into T. A
 * 401 notifies AccountUnauthorizedObservable so listeners can react, and every other failure,
 * including exceptions and timeouts, returns default(T).
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Observables;

namespace LorneVex.Core.Mobile.Implementations
{
    public abstract class BaseApiGate<TProfile>
    {
        private readonly IAnalytics _analytics;

        private readonly BaseIdentity<TProfile> _identity;

        private readonly AccountUnauthorizedObservable _unauthObs;

        public IAnalytics Analytics => _analytics;

        public BaseIdentity<TProfile> Identity => _identity;

        public AccountUnauthorizedObservable UnauthObs => _unauthObs;

        /// <summary>
        /// Static in a generic class, so each closed BaseApiGate&lt;TProfile&gt; type shares one
        /// client. The 45-second timeout surfaces as an exception that GetWithAuth catches.
        /// </summary>
        protected static readonly HttpClient _client = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(45),
        };

        public BaseApiGate(
            BaseIdentity<TProfile> identity,
            IAnalytics analytics,
            AccountUnauthorizedObservable unauthObs)
        {
            _analytics = analytics;
            _identity = identity;
            _unauthObs = unauthObs;
        }

        public async Task<T> GetWithAuth<T>(String url, Dictionary<string, string> param = null)
        {
            // Pairs are appended unencoded in enumeration order, so {a:1, b:2} turns url into
            // url?a=1&b=2, and callers must escape keys and values themselves. A null or empty
            // dictionary leaves url unchanged.
            if (param != null && param.Count > 0) {
                url += "?";
                var separator = string.Empty;
                foreach (KeyValuePair<string, string> entry in param)
                {
                    url = url + separator + entry.Key + "=" + entry.Value;
                    separator = "&";
                }
            }

            HttpRequestMessage httpReq = new HttpRequestMessage(HttpMethod.Get, url);
            httpReq.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _identity.GetUserAccessToken());
            try
            {
                var result = await _client.SendAsync(httpReq);

                if (result.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    _unauthObs.Notify();
                    return default(T);
                }

                if (result.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
            }
            return default(T);
        }

    }
}
