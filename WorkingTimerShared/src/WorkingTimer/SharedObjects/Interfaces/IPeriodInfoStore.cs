/*
 * Store contract for period summaries at day, month and year level, per profile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IPeriodInfoStore
    {
        /// <summary>
        /// The generic methods accept any PeriodInfo subtype; the getters return null when nothing
        /// is stored.
        /// </summary>
        Task Delete<TInfo>(TInfo info) where TInfo : PeriodInfo;
        Task Set<TInfo>(TInfo info, bool isFromEvent = false, SQLiteConnection? conn = null) where TInfo : PeriodInfo;
        Task<MonthInfo?> GetMonth(long profileId, int year, int month);
        Task<YearInfo?> GetYear(long profileId, int year);
        Task<List<PeriodInfo>> GetAll();
        Task<DayInfo?> GetDay(long profileId, int year, int month, int day);
        Task<DayInfo?> GetDay(long profileId, DateTime date);
    }
}
