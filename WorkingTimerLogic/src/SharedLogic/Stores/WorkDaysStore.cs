/*
 * Keeps work-day rows in the SQLite table work_days with the month stored zero-based: SetWorkDay
 * decrements it before writing, and GetWorkDay, Get and GetWorkDays increment it on the objects
 * they return. SetWorkDay, DeleteWorkDay and DeleteWorkDayByProfile publish bus events on the
 * connection that made the change, each paired with an event of opposite effect, unless the change
 * came from an event or the sign-in is anonymous; SyncOldData publishes for every row it updates.
 * These writes and DeleteAllWorkDays either use a connection the caller passes or go through
 * dbHelper's async database. The remaining methods are filtered reads and counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorneVex.Core.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using SQLite;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Utils;

namespace WorkingTimer.SharedLogic.Stores {
	public class WorkDaysStore : BaseStore, IWorkDaysStore {

		private readonly Identity _identity;
		private readonly IBus _bus;
		private readonly IAnalytics _analytics;
		private readonly IProfileStore _profileStore;

		public WorkDaysStore(ISQLite sqlite, Identity identity, IProfileStore profileStore, IBus bus, IAnalytics analytics) : base(sqlite) {
			_bus = bus;
			_analytics = analytics;
			_profileStore = profileStore;
			_identity = identity;
		}

		/// <summary>
		/// Returns the saved record re-read from the table, or null for a null record, a zero day,
		/// month or year, or a missing profile. isForce inserts even when Id is positive, and a
		/// passed connection is used with no transaction of its own.
		/// </summary>
		public async Task<WorkDay> SetWorkDay(WorkDay workDay, bool isForce = false, bool isFromEvent = false, SQLiteConnection connection = null) {
			if (workDay == null) {
				_analytics.TrackBackendEvent("Data fail", "Trying to save null work day");
				return null;
			}
			if (workDay.Day == 0 || workDay.Month == 0 || workDay.Year == 0) {
				return null;
			}
			if (workDay.WorkDayGuid == null) {
				workDay.WorkDayGuid = MassTransit.NewId.Next().ToString();
			}
			// Until the Month++ below the object is in stored form, so a March record is written,
			// and reported in events, with Month 2.
			workDay.Month--;
			var profile = await _profileStore.GetProfile(workDay.ProfileId, connection);
			if (profile == null) {
				_analytics.TrackBackendEvent("Data fail", $"Profile with id {workDay.ProfileId} not exists!?");
				return null;
			}
			var profileGuid = profile.ProfileGuid;
			var workDayId = workDay.Id;
			// The old row comes back one-based and is shifted to the same stored form because it
			// becomes the payload of the event that reverts an update.
			var oldRecord = workDay.Id > 0 ? await GetWorkDay(workDay.Id) : null;
			if (oldRecord != null) {
				oldRecord.Month--;
			}
			// No events for changes replayed from an event, for placeholders or under an anonymous
			// sign-in.
			var canPublishEvent = !isFromEvent && !workDay.IsPlaceholder && !_identity.IsSignInAnonymous();
			// A leave, sick or unpaid-leave day is pending when the profile has a company.
			workDay.IsPending =
				profile.HasCompany()
				&& (workDay.IsSickDay || workDay.IsVacation || workDay.IsUnpaidVacation);

			async Task Inner(SQLiteConnection conn) {
				// Each key is the event to publish and its value the event with the opposite
				// effect: a creation pairs with a deletion, an update with a modification holding
				// the old values.
				var actions = new Dictionary<IEvent, IEvent>();
				if (workDay.Id <= 0 || isForce) {
					conn.Insert(workDay);
					// The final re-read uses the id the insert left on workDay.
					workDayId = workDay.Id;
					if (canPublishEvent) {
						var wdCreated = GetCreatedEvent(workDay, profileGuid);
						actions.Add(wdCreated, GetWorkDayDeleted(workDay, profileGuid));
					}
				} else {
					// Events follow only when exactly one row was updated; an Id with no row
					// changes nothing and publishes nothing.
					if (conn.Update(workDay) == 1 && canPublishEvent) {
						var wdModified = GetWorkDayModified(workDay, profileGuid);
						actions.Add(wdModified, !workDay.IsPlaceholder ? GetWorkDayModified(oldRecord, profileGuid) : GetWorkDayDeleted(workDay, profileGuid));
					}
				}
				// The dictionary is passed even when empty, together with the connection that made
				// the write.
				await _bus.PublishAsync(actions, conn);
			}
			try {
				// Exceptions on either path are only tracked; the re-read still runs, and for a
				// new record whose insert threw workDayId is still zero or less, so null is
				// returned.
				if (connection == null) {
					await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(Inner, _analytics);
				} else {
					await Inner(connection);
				}
			}
			catch (Exception ex) {
				_analytics.TrackException(ex);
			}
			// Restores the caller's object to one-based form; the value returned is a fresh read,
			// not workDay itself.
			workDay.Month++;
			return await GetWorkDay(workDayId);
		} 

		/// <summary>
		/// The event's IsHoliday takes IsVacation and IsHolidayPublic takes IsHoliday. An empty
		/// ProjectId becomes Guid.Empty; any other value goes through Guid.Parse, which throws if
		/// it is not a Guid.
		/// </summary>
		private WorkDayCreated GetCreatedEvent(WorkDay workDay, Guid profileGuid) {
			var wdCreated = new WorkDayCreated(MassTransit.NewId.NextGuid(), workDay.WorkDayGuid.GetAsGuid(), profileGuid, _identity.GetUserId()) {
				EntityId = workDay.WorkDayGuid.GetAsGuid(),
				BrkTime = workDay.BrkTime,
				CashPerHour = workDay.CashPerHour,
				Day = workDay.Day,
				Hours = workDay.Hours,
				InTime = workDay.InTime,
				IsDayPaid = workDay.IsDayPaid,
				IsHoliday = workDay.IsVacation,
				IsHolidayPublic = workDay.IsHoliday,
				IsHolidayForce = workDay.IsHolidayForce,
				IsIllness = workDay.IsIllness,
				Month = workDay.Month,
				OutTime = workDay.OutTime,
				UseFinances = workDay.UseFinances,
				UseShifts = workDay.UseShifts,
				Year = workDay.Year,
				RelatedWorkDayGuid = workDay.RelatedWorkDayGuid.GetAsGuid(),
				IsHomeoffice = workDay.IsHomeoffice,
				IsSickDay = workDay.IsSickDay,
				IsCompensatoryTimeOff = workDay.IsCompensatoryTimeOff,
				IsUnpaidVacation = workDay.IsUnpaidVacation,
				IsTraining = workDay.IsTraining,
				IsDoctorVisit = workDay.IsDoctorVisit,
				IsTechnicalDay = workDay.IsTechnicalDay,
				RecordType = workDay.RecordType,
				ProjectId = string.IsNullOrEmpty(workDay.ProjectId) ? Guid.Empty : Guid.Parse(workDay.ProjectId),
				WorkRequestId = workDay.WorkRequestId
			};
			return wdCreated;
		}

		/// <summary>
		/// Same mapping as GetCreatedEvent plus Money, used for the new values of an update and,
		/// with the old row, for its reversal.
		/// </summary>
		private WorkDayModified GetWorkDayModified(WorkDay workDay, Guid profileGuid) {
			var wdModified = new WorkDayModified(MassTransit.NewId.NextGuid(), workDay.WorkDayGuid.GetAsGuid(), profileGuid, _identity.GetUserId()) {
				EntityId = workDay.WorkDayGuid.GetAsGuid(),
				BrkTime = workDay.BrkTime,
				CashPerHour = workDay.CashPerHour,
				Day = workDay.Day,
				Hours = workDay.Hours,
				InTime = workDay.InTime,
				IsDayPaid = workDay.IsDayPaid,
				IsHoliday = workDay.IsVacation,
				IsHolidayPublic = workDay.IsHoliday,
				IsHolidayForce = workDay.IsHolidayForce,
				IsIllness = workDay.IsIllness,
				Month = workDay.Month,
				OutTime = workDay.OutTime,
				UseFinances = workDay.UseFinances,
				UseShifts = workDay.UseShifts,
				Year = workDay.Year,
				RelatedWorkDayGuid = workDay.RelatedWorkDayGuid.GetAsGuid(),
				IsHomeoffice = workDay.IsHomeoffice,
				IsSickDay = workDay.IsSickDay,
				IsCompensatoryTimeOff = workDay.IsCompensatoryTimeOff,
				IsUnpaidVacation = workDay.IsUnpaidVacation,
				IsTraining = workDay.IsTraining,
				IsDoctorVisit = workDay.IsDoctorVisit,
				IsTechnicalDay = workDay.IsTechnicalDay,
				Money = workDay.Money,
				RecordType = workDay.RecordType,
                ProjectId = string.IsNullOrEmpty(workDay.ProjectId) ? Guid.Empty : Guid.Parse(workDay.ProjectId),
				WorkRequestId = workDay.WorkRequestId
            };
			return wdModified;
		}

		/// <summary>
		/// Carries only the identifiers and WorkRequestId, which is all a deletion needs.
		/// </summary>
		private WorkDayDeleted GetWorkDayDeleted(WorkDay workDay, Guid profileGuid) {
			var wdDeleted = new WorkDayDeleted(MassTransit.NewId.NextGuid(), workDay.WorkDayGuid.GetAsGuid(), profileGuid, _identity.GetUserId()) {
				EntityId = workDay.WorkDayGuid.GetAsGuid(),
				WorkRequestId = workDay.WorkRequestId
			};
			return wdDeleted;
		}

		/// <summary>
		/// GetWorkDay returns Month one-based, the form SetWorkDay expects, so the month is
		/// unchanged by the round trip.
		/// </summary>
		public async Task SetWorkDayHoliday(long id, bool isHoliday) {
			var exist = await GetWorkDay(id);
			exist.IsVacation = isHoliday;
			await SetWorkDay(exist);
		}

		/// <summary>
		/// The row is loaded first so the deletion event and its creation counterpart can carry it;
		/// ids of zero or less and missing rows do nothing.
		/// </summary>
		public async Task DeleteWorkDay(long id, bool isFromEvent = false, SQLiteConnection connection = null) {
			if (id <= 0) {
				return;
			}
			var workDay = await GetWorkDay(id);
			if (workDay == null) {
				return;
			}
			async Task Inner(SQLiteConnection conn) {
				// Events follow only when exactly one row was removed.
				if (conn.Execute("DELETE FROM [work_days] WHERE id = ?", id) == 1) {
					var isAnonymus = _identity.IsSignInAnonymous();
					if (!isFromEvent && !workDay.IsPlaceholder && !isAnonymus) {
						var prof = await _profileStore.GetProfile(workDay.ProfileId, conn);
						var wdDeleted = GetWorkDayDeleted(workDay, prof.ProfileGuid);
						await _bus.PublishAsync(wdDeleted, GetCreatedEvent(workDay, prof.ProfileGuid), conn);
                    }
				}
			};
			// On a caller's connection exceptions reach the caller; in the method's own
			// transaction they are caught and tracked.
			if (connection != null) {
				await Inner(connection);
			}
			else {
				await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(async conn => {
					try { await Inner(conn); }
					catch (Exception ex) { _analytics.TrackException(ex); }
				}, _analytics);
			}
		}

		/// <summary>
		/// A non-positive id does nothing, and exceptions on either path are tracked, not rethrown.
		/// </summary>
		public async Task DeleteWorkDayByProfile(long profileId, bool isFromEvent = false, SQLiteConnection connection = null) {
			if (profileId <= 0) {
				return;
			}
			try {
				if (connection == null) {
					await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(InnerDelete, _analytics);
				} else {
					await InnerDelete(connection);
				}
			}
			catch (Exception ex) {
				_analytics.TrackException(ex);
			}

			async Task InnerDelete(SQLiteConnection conn) {
				// Deletes caused by an event or made under an anonymous sign-in run as one
				// statement with no events.
				if (isFromEvent || _identity.IsSignInAnonymous()) {
					conn.Execute("DELETE FROM work_days WHERE profile_id = ?", profileId);
					return;
				}
				// The rows are read before they are deleted, so each one can still fill its events.
				var workDays = await GetAllWorkDaysByProfile(profileId);
				conn.Execute("DELETE FROM work_days WHERE profile_id = ?", profileId);
				var profile = await _profileStore.GetProfile(profileId);
				foreach (var workDay in workDays) {
					var wdDeleted = new WorkDayDeleted(MassTransit.NewId.NextGuid(), workDay.WorkDayGuid.GetAsGuid(), profile.ProfileGuid, _identity.GetUserId()) {
						WorkRequestId = workDay.WorkRequestId
					};
					await _bus.PublishAsync(wdDeleted, GetCreatedEvent(workDay, profile.ProfileGuid), conn);
				}
			}
		}
		
		/// <summary>
		/// Removes the rows of every profile whose account_id is the current user id, in one
		/// statement and with no events.
		/// </summary>
		public async Task DeleteAllWorkDays(SQLiteConnection connection = null) { 
			var query = $"DELETE FROM work_days WHERE profile_id IN (SELECT id FROM profile WHERE account_id = ?)";
			var accountID = _identity.GetUserId();  
			if(connection == null){
				await dbHelper.GetAsyncDB().ExecuteAsync(query, accountID);
			}else{
				connection.Execute(query, accountID);
			}
		}
		
		/// <summary>
		/// -1 for the profile and the date parts leaves the WHERE clause empty, so every row comes
		/// back ordered by day and in_time.
		/// </summary>
		public Task<List<WorkDay>> GetAllWorkDays() {
			return GetAllWorkDaysByProfile(-1);
		}

		public async Task<WorkDay> GetWorkDay(long id) {
			if (id <= 0) {
				return null;
			}

			try {
				// GetAsync throws when no row has this key; the catch turns that into null.
				var result = await dbHelper.GetAsyncDB().GetAsync<WorkDay>(id);
				if (result != null) {
					result.Month++;
				}

				return result;
			}
			catch {
				// exception is raised when data does not exist
			}

			return null;
		}
		
		public async Task<WorkDay> Get(Guid guid) {
            if (guid == Guid.Empty) {
                return null;
            }
            var db = dbHelper.GetAsyncDB();
            var q = "SELECT * FROM work_days WHERE work_day_guid = ?";
            // The first match is returned; no match gives null.
            var result = (await db.QueryAsync<WorkDay>(q, guid)).FirstOrDefault();
			if (result != null) {
				result.Month++;
            }
            return result;
		}
		

		public Task<List<WorkDay>> GetAllWorkDaysByProfile(long profileId) {
			return GetWorkDaysByDate(-1, -1, -1, profileId);
		}

		public Task<List<WorkDay>> GetVacations(int year, long profileId) {
			// year and profileId are formatted into the SQL text rather than bound as parameters.
			return GetWorkDays($"year = {year} AND profile_id = {profileId} AND is_holiday = 1", null);
		}

		public Task<List<WorkDay>> GetWorkDaysByDate(int day, int month, int year, long profileId) {
			// A filter is added for each set argument: profileId other than -1, year above zero,
			// month zero or more (stored as month - 1), day above zero. Day -1, month 3, year -1,
			// profile 7 give "profile_id = 7 AND month = 2".
			var query = profileId != -1 ? $"profile_id = {profileId}" : string.Empty;
            if (year > 0) {
				if (query.Length != 0) query += " AND ";
				query += "year = " + year;
			}
			if (month >= 0) {
                if (query.Length != 0) query += " AND ";
                query += $"month = {month - 1}";
			}
			if (day > 0) {
                if (query.Length != 0) query += " AND ";
                query += "day = " + day;
            }
			return GetWorkDays(query, "day ASC, in_time ASC");
		}

		/// <summary>
		/// WHERE and ORDER BY are added only when given, param fills the ? placeholders in order,
		/// and every row gets Month back one-based; on any exception it is tracked and null, not an
		/// empty list, is returned.
		/// </summary>
		async Task<List<WorkDay>> GetWorkDays(string where, string orderBy, params object[] param) {
			try {
				var stat = "SELECT * FROM work_days";
				if (!string.IsNullOrEmpty(where)) {
					stat += " where " + where;
				}
				if (!string.IsNullOrEmpty(orderBy)) {
					stat += " order by " + orderBy;
				}

				var results = await dbHelper.GetAsyncDB().QueryAsync<WorkDay>(stat, param);
				foreach (var item in results) {
					item.Month++;
                }
                return results;
			}
			catch (Exception ex) {
				_analytics.TrackException(ex);
				return null;
			}
		}

		/// <summary>
		/// Gives a WorkDayGuid to each row that has none, has non-zero in_time and out_time and
		/// belongs to a profile with a ProfileGuid, writes it back and publishes a creation event
		/// for it.
		/// </summary>
		public async Task SyncOldData() {
            var profiles = (await _profileStore.GetAllProfiles(true)).Where(p => p.ProfileGuid != Guid.Empty);

            var db = dbHelper.GetAsyncDB();
			// With no profile that has a guid, this string is empty and there is nothing to sync.
			var profilesQuery = string.Join(" OR ", profiles.Select(x => $"profile_id = {x.Id}"));
			if (profilesQuery.Length == 0) {
				return;
			}
			var q = $"SELECT * FROM work_days WHERE ({profilesQuery}) AND in_time != 0 AND out_time != 0";
            // Rows come from QueryAsync directly, so Month stays zero-based in the update and in
            // the events.
            var all = await db.QueryAsync<WorkDay>(q);
			var usedRelatedWOrkDays = new Dictionary<long, (string workDayGuid, string relatedWorkDayGuid)>();
			var profileGuidById = profiles.ToDictionary(x => x.Id, x => x.ProfileGuid);
            foreach (var wd in all) {
				if (!string.IsNullOrEmpty(wd.WorkDayGuid)) continue;
				// Related rows get matching guids: row 1 relating to row 2 gets own guid A and
				// related guid B and stores (B, A) under key 2; row 2 then takes B as its own and
				// A as related.
				if (wd.RelatedWdId > 0) {
					if (usedRelatedWOrkDays.ContainsKey(wd.Id)) {
						var ids = usedRelatedWOrkDays[wd.Id];
						wd.WorkDayGuid = ids.workDayGuid;
						wd.RelatedWorkDayGuid = ids.relatedWorkDayGuid;
					} else {
						wd.WorkDayGuid = MassTransit.NewId.Next().ToString();
						wd.RelatedWorkDayGuid = MassTransit.NewId.Next().ToString();
						usedRelatedWOrkDays.Add(wd.RelatedWdId, (wd.RelatedWorkDayGuid, wd.WorkDayGuid));
					}
				}
                if (string.IsNullOrEmpty(wd.WorkDayGuid)) {
                    wd.WorkDayGuid = MassTransit.NewId.Next().ToString();
                }
				try {
					// Each row has its own transaction; a failing row is tracked and the loop goes
					// on.
					await db.RunInTransactionWithWaiting(async conn => {
						if (conn.Update(wd) == 1) {
							var created = GetCreatedEvent(wd, profileGuidById[wd.ProfileId]);
							await _bus.PublishAsync(created, GetWorkDayDeleted(wd, profileGuidById[wd.ProfileId]), conn);
						}
					}, _analytics);
				}
				catch (Exception ex) {
					_analytics.TrackException(ex);
                }
            }
		}

		public async Task<int> GetUsedSickDays(int year, long profileId) {
			var q = "profile_id = ? AND year = ? AND is_sick_day = 1";
			var result = await GetWorkDays(q, string.Empty, profileId, year);
			return result.Count;
		}

		public async Task<int> GetHolidays(int month, int year, long profileId) {
			var q = "profile_id = ? AND year = ? AND month = ? AND is_public_holiday = 1";
			// month arrives one-based and is bound zero-based to match the table.
			var result = await GetWorkDays(q, string.Empty, profileId, year, month - 1);
			return result.Count;
		}

		public async Task<bool> HasForcedFalseHoliday(long profileId, DateTime date) {
			var q = "profile_id = ? AND year = ? AND month = ? AND day = ? AND is_holiday_force = 1";
			// date.Month is bound zero-based; true when at least one row on that date has
			// is_holiday_force set.
			var result = await GetWorkDays(q, string.Empty, profileId, date.Year, date.Month - 1, date.Day);
			return result.Count > 0;
		}

        public async Task<int> GetWorkDayCount() {
            var accountId = _identity.GetUserId();
            var q = $"SELECT count(1) FROM work_days WHERE profile_id IN (SELECT id FROM profile WHERE account_id = ?)";
            var result = await dbHelper.GetAsyncDB().QueryAsync<int>(q, accountId);
            // FirstOrDefault yields 0 when the query returns no row.
            return result.FirstOrDefault();
        }

        public Task<List<WorkDay>> GetByProject(Guid projectId) {
            var q = "project_id = ?";
            return GetWorkDays(q, "id", projectId);
        }

		public async Task<DateTime[]> GetHolidays(DateTime startDate, DateTime endDate, long profileId) {
			var holidays = new List<DateTime>();
			// Steps startDate forward one day per query while the whole-day difference to endDate
			// is not negative; for two midnight dates both ends are checked, and an end before the
			// start gives an empty array.
			while ((endDate - startDate).Days >= 0) {
				var q = "SELECT count(1) FROM work_days WHERE profile_id = ? AND year = ? AND month = ? AND day = ? AND is_public_holiday = 1 GROUP BY year, month, day";
				var count = await dbHelper.GetAsyncDB().ExecuteScalarAsync<int>(q, profileId, startDate.Year, startDate.Month - 1, startDate.Day);
				if (count > 0) {
					holidays.Add(startDate);
				}
				startDate = startDate.AddDays(1);
			}
			 
			return holidays.ToArray();
		}
	}
}
