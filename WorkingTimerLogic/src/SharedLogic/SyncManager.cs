/*
 * Coordinates a one-time migration of old local data to the current account and keeps its state in
 * the preference store under "last_sync", "old_data_init" and "sync_in_progress". CanPromptSync is
 * true only when migration has not started, old profile data exists and no sync is flagged as
 * running. SyncOldDataWithCurrentAccount marks the migration started and raises sync_in_progress.
 * It then syncs profiles, finance models, work days and notes in that order, clears the flag and
 * publishes the loaded profiles. TrySyncOldDataWithCurrentAccount reruns the migration only while
 * sync_in_progress is still set, which happens when an earlier run threw.
 */
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.SharedLogic
{
    public class SyncManager : ISyncManager
    {
        /// <summary>
        /// The semaphore and _isOldDataSyncOn are both static, so only one migration runs at a time
        /// across all instances.
        /// </summary>
        private static readonly SemaphoreSlim _semaphor = new SemaphoreSlim(1);
        private static bool _isOldDataSyncOn = false;
        private readonly IPreferenceStore _prefStore;
        private readonly IProfileStore _profileStore;
        private readonly IWorkDaysStore _workDayStore;
        private readonly INotesStore _noteStore;
        private readonly IFinanceModelsStore _finModelStore;
        private readonly ProfilesLoadedObservable _profileLoadedObs;
        private readonly IAnalytics _analytics;
        private readonly IWTEventStore _eventStore;

        public SyncManager(IPreferenceStore prefStore,
                           IProfileStore profileStore,
                           IWorkDaysStore workDayStore,
                           INotesStore noteStore,
                           IFinanceModelsStore finModelStore,
                           IWTEventStore eventStore,
                           ProfilesLoadedObservable profileLoadedObs,
                           IAnalytics analytics)
        {
            _prefStore = prefStore;
            _profileStore = profileStore;
            _workDayStore = workDayStore;
            _noteStore = noteStore;
            _finModelStore = finModelStore;
            _profileLoadedObs = profileLoadedObs;
            _analytics = analytics;
            _eventStore = eventStore;
        }

        public void SetLastSync()
        {
            // The same key RealtimeEventSender stamps after a full upload.
            _prefStore.SetValue("last_sync", DateTimeOffset.Now.ToUnixTimeMilliseconds());
        }

        public DateTimeOffset? GetLastSync()
        {
            var val = _prefStore.GetValue<long>("last_sync", 0);
            // A stored 0 means no sync has ever been recorded, so null is returned.
            if (val == 0)
                return null;
            return DateTimeOffset.FromUnixTimeMilliseconds(val);
        }

        public void SetOldDataInit()
        {
            _prefStore.SetValue("old_data_init", true);
        }

        public Task TrySyncOldDataWithCurrentAccount()
        {
            if (SyncInProgress())
                return SyncOldDataWithCurrentAccount();
            
            return Task.CompletedTask;
        }

        public async Task<bool> CanPromptSync()
        {
            var res = !GetOldDataInit();

            if (res)
                res = await HaveOldData();
            
            return res && !SyncInProgress();
        }

        public async Task<int> UnsyncedEventCount()
        {
            var events = await _eventStore.GetServerUnsync();
            var count = events.Count();
            
            return count;
        }

        public async Task SyncOldDataWithCurrentAccount()
        {
            try
            {
                await _semaphor.WaitAsync();

                // Returning here still releases the semaphore through the outer finally.
                if (_isOldDataSyncOn)
                    return;
            
                _isOldDataSyncOn = true;

                // Set before any store is synced, so CanPromptSync stops offering the migration
                // even if this run fails.
                SetOldDataInit();
                _prefStore.SetValue("sync_in_progress", true);
                try
                {
                    await _profileStore.SyncOldData();
                    await _finModelStore.SyncOldData();

                    await _workDayStore.SyncOldData();
                    await _noteStore.SyncOldData();

                    // Cleared only after all four stores succeed. An exception leaves it true, so
                    // TrySyncOldDataWithCurrentAccount will run the migration again.
                    _prefStore.SetValue("sync_in_progress", false);

                    var profiles = await _profileStore.GetAllProfiles();
                    // Observers are notified only after the in-progress flag has been cleared.
                    await _profileLoadedObs.Notify(profiles.ToArray(), false);
                }
                catch (Exception exc)
                {
                    _analytics.TrackException(exc);
                }

                // Reset after failures too, so a later call can start a new run.
                _isOldDataSyncOn = false;
            }
            finally
            {
                _semaphor.Release();
            }
        }

        private bool SyncInProgress() => _prefStore.GetValue<bool>("sync_in_progress", false);

        private bool GetOldDataInit() => _prefStore.GetValue<bool>("old_data_init", false);

        private Task<bool> HaveOldData() => _profileStore.HaveOldData();
    }
}
