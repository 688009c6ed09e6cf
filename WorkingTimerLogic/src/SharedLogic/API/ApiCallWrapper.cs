/*
 * Runs a caller-supplied API request with retries: it waits while offline, optionally checks or
 * refreshes the access token first, and retries after forced token refreshes when the server
 * answers Unauthorized. The delegate returns a status plus a value. Only an OK status returns its
 * value at once; any other status keeps its value as the fallback returned when attempts run out.
 * IdentityService performs the token refreshes, and AccountUnauthorizedObservable is notified when
 * the session cannot be recovered.
 */
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Observables;
using System;
using System.Threading.Tasks;
using System.Net.Http;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedObjects.Auth;

namespace WorkingTimer.SharedLogic.API
{
    public class ApiCallWrapper
    {
        private readonly IAnalytics _analytics;
        private readonly IConnectionValidator _connectionValidator;
        private readonly Identity _identity;
        private readonly IdentityService _identitySrv;
        private readonly AccountUnauthorizedObservable _unauthObs;

        public ApiCallWrapper(IAnalytics analytics, IConnectionValidator connectionValidator,
            Identity identity, IdentityService identitySrv, AccountUnauthorizedObservable unauthObs)
        {
            _analytics = analytics;
            _connectionValidator = connectionValidator;
            _identitySrv = identitySrv;
            _unauthObs = unauthObs;
            _identity = identity;
        }

        /// <summary>
        /// Each pass of the loop uses one attempt, offline passes included. With retry at zero or
        /// below, the delegate never runs and default(T) is returned.
        /// </summary>
        public async Task<T> MakeApiCall<T>(Func<Task<(ApiCallStatus status, T result)>> call, int retry = 3, bool checkAccessToken = false)
        {
            T defaultResult = default(T);
            int unauthCounter = 0;

            for (int i = 0; i < retry; i++)
            {
                try
                {
                    // An offline attempt waits 1.5 seconds and skips the 2-second pause at the end
                    // of the loop.
                    if (!await _connectionValidator.IsConnected())
                    {
                        await Task.Delay(1500);
                        continue;
                    }

                    if (checkAccessToken && !_identity.IsSignInAnonymous())
                    {
                        var accessToken = _identity.GetUserAccessToken();
                        if (string.IsNullOrWhiteSpace(accessToken))
                        {
                            await _unauthObs.Notify();
                            return defaultResult;
                        }

                        var expirationDate = _identity.GetAccessTokenExpiration();
                        // A soft refresh runs only when the stored expiration lies at least ten
                        // minutes in the past. A missing expiration skips it.
                        if (expirationDate.HasValue && expirationDate.Value <= DateTimeOffset.UtcNow.AddMinutes(-10))
                        {
                            await _identitySrv.TryRefreshToken(forceRefresh: false);
                        }
                    }

                    var (status, result) = await call();

                    if (status == ApiCallStatus.OK)
                        return result;
                    else if (status == ApiCallStatus.Unauthorized)
                    {
                        // With the default retry of 3 and Unauthorized on every answer, attempts
                        // one and two force a refresh (the counter goes 0 to 1 to 2), and attempt
                        // three notifies and returns the default.
                        if (unauthCounter >= 2)
                        {
                            await _unauthObs.Notify();
                            return defaultResult;
                        }

                        await _identitySrv.TryRefreshToken(forceRefresh: true);

                        unauthCounter++;
                    }
                    else
                        defaultResult = result;
                }
                catch (Exception ex)
                {
                    // The exception is swallowed after tracking, and the loop moves on to the next
                    // attempt after the usual pause.
                    _analytics.TrackException(ex);
                }

                await Task.Delay(2000);
            }

            return defaultResult;
        }
    }
}
