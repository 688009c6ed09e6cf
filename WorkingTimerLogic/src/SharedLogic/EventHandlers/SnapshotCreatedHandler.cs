/*
 * Rebuilds local data from a SnapshotCreated event, but only while no profile exists locally. A
 * missing or empty snapshot is logged and its event deleted. Otherwise profiles, finance models,
 * notes, work days, period info and projects are written in that order inside one transaction run
 * by RunInTransactionWithWaiting, and each child row is linked to its profile through a
 * ProfileGuid-to-Id map built after the profiles are saved. The shared isOk flag carries the
 * transaction's outcome out of the callback, and on success ProfileSyncObservable is notified.
 * Domain objects become app models through a JSON round trip.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimerApp.Core.Observables;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.WorkingTimer.Core.Events;
using LorneVex.WorkingTimer.Core.Models;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Observables;
using WorkingTimerProfile = WorkingTimer.SharedObjects.Models.Profile;
using WorkingTimer.Core.Models;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class SnapshotCreatedHandler : BaseWTEventHandler<SnapshotCreated>
    {
        private readonly ISQLite _sqlLite;
        private readonly IProfileStore _profileStore;
        private readonly IWorkDaysStore _workDayStore;
        private readonly INotesStore _noteStore;
        private readonly IFinanceModelsStore _finModelStore;
        private readonly IPeriodInfoStore _periodInfoStore;
        private readonly ProfileSyncObservable _profileObs;
        private readonly IAnalytics _analytics;
        private readonly IWTEventStore _eventStore;
        private readonly IProjectStore _projectStore;

        public override int Version => 1;

        public SnapshotCreatedHandler(ISQLite sqlLite,
            IProfileStore profileStore, 
            IWorkDaysStore workDayStore, 
            INotesStore noteStore,
            IFinanceModelsStore finModelStore,
            IPeriodInfoStore periodInfoStore,
            IAnalytics analytics,
            ProfileSyncObservable profileObs,
            IWTEventStore eventStore,
            IProjectStore projectStore)
        {
            _sqlLite = sqlLite;
            _profileStore = profileStore;
            _workDayStore = workDayStore;
            _noteStore = noteStore;
            _finModelStore = finModelStore;
            _periodInfoStore = periodInfoStore;
            _profileObs = profileObs;
            _analytics = analytics;
            _eventStore = eventStore;
            _projectStore = projectStore;
        }

        public override async Task<long> Handle(SnapshotCreated @event)
        {
            // Profiles already on the device are read first, so that a snapshot is applied only to
            // an empty local store.
            var existingProfiles = await _profileStore.GetAllProfiles(false, null);

            // Stays null until the transaction body finishes or fails. The values true and false
            // record its outcome and decide both the notification and the return value.
            bool? isOk = null;
            if (@event == null || @event.Profiles == null || @event.Profiles.Count == 0)
            {
                _analytics.TrackEvent("invalid_snapshot", "events", $"{@event?.AccountId}, count: {@event?.Profiles?.Count}");

                // Removing the event is best effort: any exception from the delete is swallowed
                // and 0 is still returned.
                try
                {
                    await _eventStore.DeleteEvent(@event.Id);
                } 
                catch { }

                return 0;
            }
            else if (existingProfiles.Count > 0)
            {
                // Any local profile means data is already present, so the snapshot is only logged
                // and no row is written.
                _analytics.TrackEvent("replacing_snapshot", "events", $"accountId: {@event?.AccountId}");
                return 0;
            }

            try
            {
                // RunInTransactionWithWaiting commits when the callback finishes. On an exception
                // it rolls back without rethrowing, so failures inside the body reach this method
                // only through isOk. The conn it supplies is handed to every store call, so all
                // writes share the transaction.
                await _sqlLite.GetAsyncDB().RunInTransactionWithWaiting(async (conn) =>
                {
                    try
                    {
                        var profileNames = new HashSet<string>();

                        // Snapshot entries are grouped by ProfileGuid and only the first entry of
                        // each group is saved, so each profile guid yields one local profile.
                        foreach (var userProfiles in @event.Profiles.Values.GroupBy(p => p.ProfileGuid))
                        {
                            var p = userProfiles.First();

                            // A duplicate name under a different guid gets "1" appended: two
                            // profiles both named Work are saved as Work and Work1. The rename
                            // changes the event's own object.
                            if (profileNames.Contains(p.Name))
                            {
                                p.Name += "1";
                            }

                            profileNames.Add(p.Name);

                            await _profileStore.SetProfile(ConvertModel<WorkingTimerProfile>(p), false, true, conn);
                        }

                        // Built after the inserts so that it holds the Id each profile received
                        // locally. The later loops use it to set ProfileId and to skip any entry
                        // whose ProfileGuid matches no saved profile.
                        var profiles = (await _profileStore.GetAllProfiles(false, conn)).ToDictionary(p => p.ProfileGuid, p => p.Id);

                        foreach (var fin in @event.FinanceModels.Values)
                        {
                            if (profiles.ContainsKey(fin.ProfileGuid))
                            {
                                var finModel = ConvertModel<WorkingTimer.SharedObjects.Models.FinanceModel>(fin);
                                finModel.ProfileId = profiles[finModel.ProfileGuid];

                                await _finModelStore.SetFinanceModel(finModel, false, true, conn);
                            }
                        }

                        foreach (var note in @event.Notes.Values)
                        {
                            if (profiles.ContainsKey(note.ProfileGuid))
                            {
                                var noteModel = ConvertModel<SharedObjects.Models.Note>(note);
                                noteModel.ProfileId = profiles[noteModel.ProfileGuid];
                                await _noteStore.SetNote(noteModel, false, true, conn);
                            }
                        }

                        // Holds work days saved before their partner was seen, keyed by their own
                        // WorkDayGuid, so that the partner can link to them when it arrives.
                        Dictionary<Guid, long> relatedWorkDayIds = new Dictionary<Guid, long>();

                        foreach (var wd in @event.WorkDays.Values)
                        {
                            if (profiles.ContainsKey(wd.ProfileGuid))
                            {
                                var workDay = ConvertModel<SharedObjects.Models.WorkDay>(wd);

                                long relatedWorkDayId = 0;

                                // If the partner is already saved, this day points to it at once;
                                // otherwise relatedWorkDayId stays 0.
                                if (wd.RelatedWorkDayGuid.HasValue)
                                {
                                    if (relatedWorkDayIds.ContainsKey(wd.RelatedWorkDayGuid.Value))
                                    {
                                        relatedWorkDayId = relatedWorkDayIds[wd.RelatedWorkDayGuid.Value];
                                        workDay.RelatedWdId = relatedWorkDayId;
                                    }
                                }

                                workDay.ProfileId = profiles[workDay.ProfileGuid];
                                // The stored month is one higher than the snapshot's: a snapshot
                                // month of 4 is saved as 5.
                                ++workDay.Month;

                                await _workDayStore.SetWorkDay(workDay, false, true, conn);

                                // Worked case: day A (guid a, related to b) comes first, is saved
                                // with Id 7 and recorded as a→7. Day B (related to a) then finds 7
                                // and is saved with RelatedWdId 7 and Id 8. A is then reloaded,
                                // given RelatedWdId 8 and saved again, and a is removed from the
                                // map.
                                if (wd.RelatedWorkDayGuid.HasValue)
                                {
                                    if (relatedWorkDayId == 0)
                                    {
                                        relatedWorkDayIds[wd.WorkDayGuid] = workDay.Id;
                                    }
                                    else
                                    {
                                        var relatedWd = await _workDayStore.GetWorkDay(relatedWorkDayId);

                                        if (relatedWd != null)
                                        {
                                            relatedWd.RelatedWdId = workDay.Id;
                                            await _workDayStore.SetWorkDay(relatedWd, false, true, conn);
                                            relatedWorkDayIds.Remove(wd.RelatedWorkDayGuid.Value);
                                        }
                                    }
                                }
                            }
                        }

                        foreach (var p in @event.PeriodInfo.Values)
                        {
                            if (profiles.ContainsKey(p.ProfileGuid))
                            {
                                var per = ConvertModel<WorkingTimer.SharedObjects.Models.PeriodInfo>(p);
                                per.ProfileId = profiles[per.ProfileGuid];
                                await _periodInfoStore.Set(per, true, conn);
                            }
                        }

                        // Projects are stored as they are, with no ConvertModel step and no
                        // profile check.
                        foreach (var p in @event.Projects)
                        {
                            await _projectStore.SetProject(p.Value, false, true, conn);
                        }

                        isOk = true;
                    }
                    catch (Exception)
                    {
                        // Failure is recorded first, then the exception is rethrown so that the
                        // wrapper rolls the transaction back.
                        isOk = false;
                        throw;
                    }
                }, _analytics);
            }
            catch (Exception e)
            {
                _analytics.TrackException(e);
                // An outcome already set by the body is kept; only when none was recorded does a
                // failure here become false.
                isOk = isOk ?? false;
            }

            // Polls every 500 ms until isOk is set; if the body never runs, the catch above sets
            // it.
            while (!isOk.HasValue)
            {
                await Task.Delay(500);
            }

            // Observers are told only after a committed import.
            if (isOk == true)
            {
                await _profileObs.Notify();
            }

            // Returns 0 when the import succeeded and 1 otherwise.
            return isOk == true ? 0 : 1;
        }

        /// <summary>
        /// Copies a domain object into an app model by serializing it to JSON and reading it back,
        /// so properties are matched by name and those missing from the source keep their defaults.
        /// </summary>
        private TAppModel ConvertModel<TAppModel>(object domainModel)
        {
            return JsonConvert.DeserializeObject<TAppModel>(JsonConvert.SerializeObject(domainModel));
        }
    }
}
