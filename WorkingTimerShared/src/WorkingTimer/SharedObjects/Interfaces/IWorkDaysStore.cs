/*
 * Store contract for WorkDay records, queried by id, Guid, date, profile, project or year.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IWorkDaysStore
    {
        Task<WorkDay?> GetWorkDay(long id);
        /// <summary>
        /// SetWorkDay returns the stored WorkDay, which callers use rather than the one they passed
        /// in.
        /// </summary>
        Task<WorkDay> SetWorkDay(WorkDay wd, bool isForce = false, bool isFromEvent = false, SQLiteConnection? connection = null);
        Task DeleteWorkDay(long id, bool isFromEvent = false, SQLiteConnection? connection = null);
        Task<List<WorkDay>> GetWorkDaysByDate(int day, int month, int year, long profileId);
        Task<List<WorkDay>> GetAllWorkDays();
        Task<List<WorkDay>> GetVacations(int year, long profileId);
        /// <summary>
        /// Returns a count for one month, while the range overload returns the matching dates.
        /// </summary>
        Task<int> GetHolidays(int month, int year, long profileId);
        Task<DateTime[]> GetHolidays(DateTime startDate, DateTime endDate, long profileId);
        Task<bool> HasForcedFalseHoliday(long profileId, DateTime date);
        Task<int> GetUsedSickDays(int year, long profileId);
        Task<WorkDay?> Get(Guid guid);
        /// <summary>
        /// Deletes every WorkDay of a profile, optionally within a caller's connection.
        /// </summary>
        Task DeleteWorkDayByProfile(long profileId, bool isFromEvent = false, SQLiteConnection connection = null);
        Task DeleteAllWorkDays(SQLiteConnection conn);
        Task SyncOldData();
        Task<int> GetWorkDayCount();
        Task<List<WorkDay>> GetByProject(Guid projectId);
    }
}
