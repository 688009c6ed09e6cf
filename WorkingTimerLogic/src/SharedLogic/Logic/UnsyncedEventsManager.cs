/*
 * Loads events that are stored locally but not yet synced to the server into the shared Identity,
 * then tells observers how many are pending. Loading runs under a static one-slot semaphore, so
 * concurrent calls from any instance are serialized. Events are filtered to the signed-in account
 * and to ids not already held, which lets the load be repeated without adding duplicates.
 * GetFolderPath resolves and creates a working folder under the storage root.
 */
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Threading.Tasks;
using System.IO;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Enums;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using WorkingTimerApp.Core.Observables;
using WorkingTimer.SharedObjects.Auth;
using System.Threading;
using System.Linq;

namespace WorkingTimer.SharedLogic.Logic
{
    public class UnsyncedEventsManager : IUnsyncedEventsHandler
    {
        const string EX_EVENTS_JSON = "data_events.json";

        private readonly IWTEventStore _eventStore;
        private readonly IAnalytics _analytics;
        private readonly IStorageInfo _storageInfo;
        private readonly Identity _identity;
        private readonly IPermissionValidator _permValidator;
        private readonly NewUnsyncedEventsObservable _newUnsyncedEventsObs;

        public UnsyncedEventsManager(IWTEventStore eventStore, IAnalytics analytics, IStorageInfo storageInfo,
            Identity identity, IPermissionValidator permValidator, NewUnsyncedEventsObservable newUnsyncedEventsObs)
        {
            _eventStore = eventStore;
            _analytics = analytics;
            _storageInfo = storageInfo;
            _identity = identity;
            _permValidator = permValidator;
            _newUnsyncedEventsObs = newUnsyncedEventsObs;
        }

        public async Task HandleUnsyncedEvents()
        {
        }

        /// <summary>
        /// Does nothing when the Identity has no profiles; in that case the loaded flag is not set
        /// and no notification is sent.
        /// </summary>
        public async Task LoadUnsyncedEvents()
        {
            
            //load event from db
            if (_identity.HasAnyProfiles)
            {
                try
                {
                    await _semaphore.WaitAsync();
                    var accountId = _identity.GetUserId();
                    // Ids already held are captured under the semaphore, so two overlapping loads
                    // cannot both add the same event.
                    var loadedEventIds = _identity.UnsyncedEvents.Select(ue => ue.EventId).ToList();
                    var events = (await _eventStore.GetServerUnsync()).Where(ue => ue.AccountId == accountId && !loadedEventIds.Contains(ue.EventId));
                    _identity.AddUnsyncedEvents(events);

                    _identity.SetUnsyncedEventsLoaded(true);

                    // The notified count is the Identity's total pending events, not just the ones
                    // added by this call.
                    await _newUnsyncedEventsObs.Notify(_identity.UnsyncedEvents.Count);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            
        }

        string GetFolderPath()
        {
            // The folder is created on first use, so callers can write into the returned path
            // straight away.
            var path = $"{_storageInfo.GetFileStorageRoot(DirectoryType.Root)}/workingTimer";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        #region private data

        /// <summary>
        /// Static, so the lock is shared by every instance in the process, and with a count of 1
        /// only one load runs at a time.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        #endregion
    }
}
