/*
 * Turns a finished timer session into work-day records for the selected profile. The start time,
 * the pauses and the current time become minutes since midnight, and WorkDayManager creates either
 * one record with a break length or a chain of work and break records. Preferences choose between
 * the two and decide whether the new id is kept, and the saved timer values are cleared at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.Services {
	public class CounterCommonService {
		private readonly IPreferenceStore _prefStore;
		private readonly Identity _identity;
        private readonly Logic.WorkDayManager _wdManager;
		private readonly IAnalytics _analytics;

		public CounterCommonService(IPreferenceStore prefStore, Identity identity, Logic.WorkDayManager wdManager, IAnalytics analytics) {
			_prefStore = prefStore;
			_identity = identity;
			_wdManager = wdManager;
			_analytics = analytics;
		}

		public async Task SaveProgress(DateTimeOffset time, List<(DateTimeOffset pauseStart, DateTimeOffset pauseEnd)> pauses) {
			var now = DateTimeOffset.Now;

			var profile = _identity.SelectedProfile;
			// Without a profile the method returns before the timer preferences below are cleared.
			if (profile is null) {
				_analytics.TrackEvent("empty_profile", "issue", "empty");
				return;
			}
			var breakAsRecord = _prefStore.GetValue("counter-break-as-record", false);

			// One record is written for no pauses, or for a single pause while
			// counter-break-as-record is off; 8:30 is stored as 30 + 60 * 8 = 510.
			if (pauses.Count == 0 || pauses.Count <= 1 && !breakAsRecord) {
				var wd = new WorkDay {
					CashPerHour = profile.CashPerHour,
					ProfileId = profile.Id,
					Day = time.Day,
					Month = time.Month,
					Year = time.Year,
					InTime = time.Minute + 60 * time.Hour,
					OutTime = now.Minute + 60 * now.Hour,
					BrkTime = pauses.Count == 0 ? 0 : (long)(pauses[0].pauseEnd - pauses[0].pauseStart).TotalMinutes
				};
				var lastAddedId = 0L;
				if (wd.HasNonEmptyTime(profile)) {
					await _wdManager.CreateWorkDay(wd, profile);
					// The id is read after CreateWorkDay and kept only while counter-show-edit
					// (default true) is on; otherwise, or for a record with no time, 0 is stored.
					lastAddedId = _prefStore.GetValue("counter-show-edit", defVal: true) ? wd.Id : 0;
				}
				
				_prefStore.SetValue("last_counting_record_id", lastAddedId);
			}
			else {
				var wds = new List<WorkDay>();
				var i = 0;
				// Start 8:00, pauses 10:00-10:15 and 12:00-12:30, now 16:00 give work 480-600,
				// break 600-615, work 615-720, break 720-750, work 750-960.
				foreach (var (pauseStart, pauseEnd) in pauses) {
					if (i == 0) {
						var wdi = new WorkDay {
							CashPerHour = profile.CashPerHour,
							ProfileId = profile.Id,
							Day = time.Day,
							Month = time.Month,
							Year = time.Year,
							InTime = time.Minute + 60 * time.Hour,
							OutTime = pauseStart.Minute + 60 * pauseStart.Hour
						};
						wds.Add(wdi);
					}
					var wdp = new WorkDay {
						CashPerHour = profile.CashPerHour,
						ProfileId = profile.Id,
						Day = time.Day,
						Month = time.Month,
						Year = time.Year,
						InTime = pauseStart.Minute + 60 * pauseStart.Hour,
						OutTime = pauseEnd.Minute + 60 * pauseEnd.Hour,
                        RecordType = Core.Enums.WorkRecordType.Break
                    };
					wds.Add(wdp);
					i++;

					// i was already advanced, so pauses[i] is the next pause; after the last one
					// the segment ends at now.
					var lastPauseEnd = i == pauses.Count ? now : pauses[i].pauseStart;

					var wdo = new WorkDay {
						CashPerHour = profile.CashPerHour,
						ProfileId = profile.Id,
						Day = time.Day,
						Month = time.Month,
						Year = time.Year,
						InTime = pauseEnd.Minute + 60 * pauseEnd.Hour,
						OutTime = lastPauseEnd.Minute + 60 * lastPauseEnd.Hour
					};
					wds.Add(wdo);
				}

				foreach (var wd in wds) {
					if (wd.HasNonEmptyTime(profile)) { 
						await _wdManager.CreateWorkDay(wd, profile);
					}
				}
				_prefStore.SetValue("last_counting_record_id", 0L);
			}

			_prefStore.ClearValues("START_TIME", "PAUSES", "PAUSE_TIME");
		}
	}
}
