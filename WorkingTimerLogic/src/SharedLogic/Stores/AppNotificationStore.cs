/*
 * Caches app notifications in DataCacheStore under the "app_notifications" type and refreshes them
 * through a remote query. ReloadData takes the EventId of the newest cached notification by
 * Timestamp and passes it as LastEventId. It then stores any returned notifications together with
 * the newest returned EventId. An instance semaphore keeps reloads on one instance from
 * overlapping. Delete removes a single notification by EntityId and writes the rest back with a
 * recomputed newest EventId.
 */
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.Core.Queries;
using WorkingTimer.Core.ViewModels;
using WorkingTimerApp.Core.Interfaces;

namespace WorkingTimer.SharedLogic.Stores
{
    public class AppNotificationStore : IAppNotificationStore
    {
        private const string DATA_TYPE = "app_notifications";
        private readonly IQueryBus _queryBus;
        private readonly IAnalytics _analytics;
        private readonly DataCacheStore _cacheStore;
        /// <summary>
        /// Held for the whole of ReloadData and released in its finally block.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _loadSemaphor = new System.Threading.SemaphoreSlim(1, 1);

        public AppNotificationStore(
            IQueryBus queryBus,
            IAnalytics analytics,
            DataCacheStore cacheStore)
        {
            _queryBus = queryBus;
            _analytics = analytics;
            _cacheStore = cacheStore;
        }

        public Task<ICollection<AppNotificationViewModel>> Get()
        {
            return _cacheStore.Get<AppNotificationViewModel>(DATA_TYPE);
        }

        public Task Set(IEnumerable<AppNotificationViewModel> notification, Guid? eventId = null)
        {
            return _cacheStore.Set(DATA_TYPE, notification, eventId);
        }

        public async Task<Guid> ReloadData()
        {
            await _loadSemaphor.WaitAsync();
            try
            {
                Guid? lastSavedEventId = null;
                var lastNotes = await Get();
                if (lastNotes != null && lastNotes.Count > 0)
                    lastSavedEventId = lastNotes.OrderByDescending(x => x.Timestamp).Select(x => x.EventId).First();
                
                var query = new AppNotificationsQuery { LastEventId = lastSavedEventId };
                var data = await _queryBus.QueryRemoteAsync<AppNotificationsQuery, List<AppNotificationViewModel>>(query);
                // An empty or null response leaves the cache untouched and returns the previous
                // newest id, or Guid.Empty when there is none.
                if (data == null || data.Count == 0)
                    return lastSavedEventId ?? Guid.Empty;
                
                var lastEventId = data.OrderByDescending(x => x.Timestamp).Select(x => x.EventId).First();
                
                await Set(data, lastEventId);
                return lastEventId ?? Guid.Empty;
            }
            catch (Exception ex)
            {
                // The exception is logged, the semaphore is released in finally, and Guid.Empty is
                // returned.
                _analytics.TrackException(ex);
            }
            finally
            {
                _loadSemaphor.Release();
            }
            
            return Guid.Empty;
        }

        public async Task Delete(Guid id)
        {
            var data = await _cacheStore.Get<AppNotificationViewModel>(DATA_TYPE);
            // Only the first notification with a matching EntityId is removed.
            var toDelete = data.Where(n => n.EntityId == id).FirstOrDefault();
            if (toDelete == null)
                return;
            
            data.Remove(toDelete);

            // If no notifications remain, or the newest has no EventId, Guid.Empty is stored.
            var lastEventId = data
                .OrderByDescending(x => x.Timestamp)
                .Select(x => x.EventId)
                .FirstOrDefault() ?? Guid.Empty;

            await _cacheStore.Set(DATA_TYPE, data, lastEventId);
        }
    }
}
