/*
 * Uploads events not yet synced to the server to an Azure Service Bus queue, one message per
 * event, in ascending Id order. TrySendUnsynecEventsAsync drives the loop and stops at the first
 * failure, so later events never go out ahead of an earlier one. After a full pass it stamps
 * "last_sync". Each send first obtains an access key, cached as JSON under "serviceBusAccessKey"
 * and fetched from ServiceApiGate when it is absent or near expiry. It then serializes the event,
 * attaches the key and account id, sends the message and marks the event synced.
 */
using Microsoft.Azure.ServiceBus;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Interfaces;

namespace WorkingTimer.SharedLogic
{
    public class RealtimeEventSender : ISendEvent
    {
        /// <summary>
        /// The semaphore is static, so only one message is sent at a time across every instance.
        /// </summary>
        private static readonly SemaphoreSlim _semp = new SemaphoreSlim(1, 1);
        private readonly IAnalytics _analytics;
        private readonly IWTEventStore _eventStore;
        private readonly IQueueClient _queueClient;
        private readonly IPreferenceStore _prefStore;
        private readonly ServiceApiGate _serviceApiGate;
        private readonly Identity _identity;

        public RealtimeEventSender(IAnalytics analytics,
                                   IWTEventStore eventStore,
                                   IQueueClient queueClient,
                                   IPreferenceStore prefStore,
                                   ServiceApiGate serviceApiGate,
                                   Identity identity)
        {
            _analytics = analytics;
            _eventStore = eventStore;
            _queueClient = queueClient;
            _prefStore = prefStore;
            _serviceApiGate = serviceApiGate;
            _identity = identity;
        }

        public async Task<bool> TrySendUnsynecEventsAsync()
        {
            try
            {
                var unsyncEvents = await _eventStore.GetServerUnsync();
                foreach (var model in unsyncEvents.OrderBy(x => x.Id))
                {
                    var succ = await SendEvent(model);

                    // if we failed to upload message for some reason
                    // it makes no sense to continue upload in the same manner as we need to retain order of events
                    // so we are waiting for next batch of events
                    if (!succ)
                        return false;
                }

                // Reached only when every event succeeded, including when there were none to send.
                _prefStore.SetValue("last_sync", DateTimeOffset.Now.ToUnixTimeMilliseconds());

                return true;
            }
            catch (Exception exc)
            {
                // Failures while loading or iterating the events are logged and reported as false.
                _analytics.TrackException(exc);
            }

            return false;
        }

        private async Task<bool> SendEvent(EventDbModel model)
        {
            // The key is resolved before the semaphore is taken; an empty key counts as a failed
            // send and halts the batch.
            var accessKey = await GetServiceBusAccessKey();

            if (string.IsNullOrEmpty(accessKey))
                return false;

            await _semp.WaitAsync();
            try
            {
                var accId = _identity.GetUserId();
                var modelJson = JsonConvert.SerializeObject(model);
                var mes = new Message(Encoding.UTF8.GetBytes(modelJson));
                mes.MessageId = model.EventId;
                // CorrelationId and the AccountId property both carry the current user id.
                mes.CorrelationId = accId.ToString();

                mes.UserProperties.Add("AccessKey", accessKey);
                mes.UserProperties.Add("AccountId", accId);

                await _queueClient.SendAsync(mes);

                // Marked only after SendAsync returns. If marking throws, the event stays unsynced
                // and is sent again in the next batch.
                await _eventStore.MarkAsServerSync(model.EventId);

                // The pause happens while the semaphore is held, spacing consecutive sends at
                // least 50 ms apart.
                await Task.Delay(50);

                return true;
            }
            catch (Exception exc)
            {
                _analytics.TrackException(exc);
            }
            finally
            {
                _semp.Release();
            }

            return false;
        }

        private async Task<string> GetServiceBusAccessKey()
        {
            if (TryGetServiceBusAccessKeyFromCache(out var key))
            {
                return key;
            }

            if (TryGetServiceBusAccessKeyFromCache(out key))
            {
                return key;
            }

            // A fetched key is cached as JSON for later sends. A null result yields an empty
            // string, which SendEvent treats as failure.
            var busKey = await _serviceApiGate.GetServiceBusAccessKey();
            if (busKey != null)
            {
                _prefStore.SetValue("serviceBusAccessKey", JsonConvert.SerializeObject(busKey));
                return busKey.Key;
            }

            return string.Empty;
        }

        private bool TryGetServiceBusAccessKeyFromCache(out string key)
        {
            var json = _prefStore.GetValue<string>("serviceBusAccessKey", string.Empty);
            if (!string.IsNullOrEmpty(json))
            {
                var busKey = JsonConvert.DeserializeObject<LogicModels.ServiceBusAccessKey>(json);
                if (busKey != null)
                {
                    // A cached key is used only if it stays valid for more than six hours from
                    // now. Otherwise it is removed, so the caller fetches a fresh one.
                    if (busKey.ValidUntil > DateTimeOffset.UtcNow.AddHours(6))
                    {
                        key = busKey.Key;
                        return true;
                    }

                    _prefStore.ClearValues("serviceBusAccessKey");
                }
            }

            key = default;
            return false;
        }
    }
}
