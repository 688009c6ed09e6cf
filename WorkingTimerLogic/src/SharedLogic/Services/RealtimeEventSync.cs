/*
 * Connects the signed-in user to a per-user Azure Service Bus topic, applies the events that
 * arrive on it, and pushes locally stored events the server has not yet received.
 * InitServiceBusQueue makes sure the topic and a subscription exist, remembers the subscription
 * name in preferences, and registers ReceiveSessionMessage on a static client shared by all
 * instances. Incoming messages are checked by id against the event store, applied through
 * CloudManager, announced through OnRealtimeEventObservable and then completed. TrySyncOldEvents
 * runs separately, retrying sends until the store reports nothing left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.ServiceBus;
using Microsoft.Azure.ServiceBus.Management;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.Core.Interfaces;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Observables;

namespace WorkingTimer.SharedLogic.Services
{
    public class RealtimeEventSync
    {
        #region Fields

        /// <summary>
        /// Static, so one receiving client exists per process; each successful InitServiceBusQueue
        /// replaces it.
        /// </summary>
        static ISubscriptionClient busSubClient;
        private readonly IAnalytics _analytics;
        private readonly CloudManager _cloudMngr;
        private readonly IWTEventStore _eventStore;
        private readonly IConnectionValidator _connValidator;
        private readonly ISendEvent _eventSender;
        private readonly Identity _identity;
        private readonly OnRealtimeEventObservable _obs;
        private readonly IPreferenceStore _prefStore;
        private readonly ManagementClient _serviceBusMngmt;
        private readonly ISyncManager _syncManager;
        private readonly BaseConfig _config;

        #endregion
        #region Constructors

        public RealtimeEventSync(IAnalytics analytics, CloudManager cloudMngr, IWTEventStore eventStore, IConnectionValidator connValidator, ISendEvent eventSender, Identity identity, OnRealtimeEventObservable obs, IPreferenceStore prefStore, ManagementClient serviceBusMngmt, ISyncManager syncManager, BaseConfig config)
        {
            _analytics = analytics;
            _cloudMngr = cloudMngr;
            _eventStore = eventStore;
            _connValidator = connValidator;
            _eventSender = eventSender;
            _identity = identity;
            _obs = obs;
            _prefStore = prefStore;
            _serviceBusMngmt = serviceBusMngmt;
            _syncManager = syncManager;
            _config = config;
        }
        #endregion

        #region Public methods

        public async Task InitServiceBusQueue(CancellationToken clToken)
        {
            try
            {
                var userId = _identity.GetUserId();
                if (userId == 0) return; //not logged on;

                // One topic per user, named from the configured base topic and the user id,
                // created with duplicate detection and auto-deletion after 20 idle days.
                var topicName = $"{_config.ServiceBusTopic}-{userId}";
                if (!await _serviceBusMngmt.TopicExistsAsync(topicName, clToken))
                {
                    await _serviceBusMngmt.CreateTopicAsync(new TopicDescription(topicName)
                    {
                        AutoDeleteOnIdle = TimeSpan.FromDays(20),
                        RequiresDuplicateDetection = true
                    }, clToken);
                }

                var subName = _prefStore.GetValue<string>("serviceBusSubscription", string.Empty);
                if (!string.IsNullOrEmpty(subName))
                {
                    // A live client for a different subscription is closed and the subscription
                    // under the stored name is deleted; since that name stays stored, the loop
                    // below finds it missing and creates it again.
                    if (busSubClient != null && busSubClient.SubscriptionName != subName)
                    {
                        await busSubClient.CloseAsync();
                        await _serviceBusMngmt.DeleteSubscriptionAsync(topicName, subName, clToken);
                    }
                }

                // With a stored name the loop only creates that subscription when it is missing;
                // with none it draws GUID-based names. The chosen name is saved before leaving.
                var isNewSub = string.IsNullOrEmpty(subName);
                while (!clToken.IsCancellationRequested)
                {
                    if (isNewSub)
                    {
                        subName = $"events-{Guid.NewGuid()}";
                    }

                    var isSubCreated = await _serviceBusMngmt.SubscriptionExistsAsync(topicName, subName);
                    if (isNewSub && isSubCreated) continue; //if it's new then continue generate name and check again

                    if (!isSubCreated)
                    {
                        await _serviceBusMngmt.CreateSubscriptionAsync(
                            new SubscriptionDescription(topicName, subName)
                            {
                                AutoDeleteOnIdle = TimeSpan.FromDays(5),
                                MaxDeliveryCount = 30,
                                RequiresSession = true
                            }, clToken);
                    }
                    _prefStore.SetValue("serviceBusSubscription", subName);
                    break;
                }

                // PeekLock with AutoComplete off means a message leaves the subscription only when
                // ReceiveSessionMessage calls CompleteAsync, and MaxConcurrentSessions 1 handles
                // one session at a time; a session handler is needed because the subscription
                // requires sessions.
                busSubClient = new SubscriptionClient(_config.ServiceBusUri, topicName, subName, ReceiveMode.PeekLock);
                busSubClient.RegisterSessionHandler(ReceiveSessionMessage, new SessionHandlerOptions(ReceiveException)
                {
                    AutoComplete = false,
                    MaxConcurrentSessions = 1
                });
            }
            catch (Exception exception)
            {
                // Setup failures are only tracked; the caller is not told, and no client is
                // registered when the failure happens before that step.
                _analytics.TrackException(exception);
            }
        }

        public async Task TrySyncOldEvents(CancellationToken clToken)
        {
            // Ends on cancellation or when the store has no server-unsynced events; each
            // successful send records the last sync time and loops to check the store again. Being
            // offline waits 2 seconds, a failed send or an exception 10 seconds.
            while (!clToken.IsCancellationRequested)
            {
                try
                {
                    var isInternetAvailable = await _connValidator.IsConnected();
                    if (!isInternetAvailable)
                    {
                        await Task.Delay(2000);
                        continue;
                    };

                    var serverUnsyncedEvts = await _eventStore.GetServerUnsync();
                    if (serverUnsyncedEvts.Count() == 0)
                        break;

                    var result = await _eventSender.TrySendUnsynecEventsAsync();
                    if (!result)
                    {
                        await Task.Delay(10000);
                        continue;
                    }

                    _syncManager.SetLastSync();
                }
                catch (Exception e)
                {
                    _analytics.TrackException(e);
                    await Task.Delay(10000);
                }
            }
        }

        #endregion

        #region Private Methods

        private Task ReceiveException(ExceptionReceivedEventArgs args)
        {
            _analytics.TrackException(args.Exception);
            return Task.CompletedTask;
        }

        private async Task ReceiveSessionMessage(IMessageSession messageSession, Message message, CancellationToken clToken)
        {
            if (clToken.IsCancellationRequested)
                return;
            try
            {
                // A message whose MessageId is already in the event store is completed without
                // being applied again, which covers redelivery.
                var alreadyHasEvent = await _eventStore.ContainsEventWithId(message.MessageId);
                if (alreadyHasEvent)
                {
                    await messageSession.CompleteAsync(message.SystemProperties.LockToken);
                    return;
                }

                var json = Encoding.UTF8.GetString(message.Body);
                var dbEvent = JsonConvert.DeserializeObject<EventDbModel>(json);
                // Only events for the current account are applied locally, but observers are
                // notified for every message; a conversion that returns null notifies with null.
                if (dbEvent.AccountId == _identity.GetUserId())
                {
                    await _cloudMngr.HandleRemoteEvents(new List<EventDbModel> { dbEvent }, true);
                }

                await _obs.Notify(_cloudMngr.GetEventFromDbModel(dbEvent)?.Item1);
                
                await messageSession.CompleteAsync(message.SystemProperties.LockToken);
            }
            catch (Exception e)
            {
                // An exception leaves the message uncompleted, so under PeekLock it is delivered
                // again after its lock expires, up to the subscription's MaxDeliveryCount of 30.
                _analytics.TrackException(e);
            }
        }

        #endregion
    }
}
