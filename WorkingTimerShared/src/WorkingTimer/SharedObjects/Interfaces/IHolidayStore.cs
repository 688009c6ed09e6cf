/*
 * Holiday lookup by country code, by month or by date range.
 */
using System;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Enums;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IHolidayStore
    {
        Task Set(Holiday holiday);

        /// <summary>
        /// The month form returns bare day numbers; the range form below returns full dates.
        /// </summary>
        [Obsolete("Use GetHolidays with periods!")]
        Task<int[]> GetHolidays(int year, int month, string countryCode);
        Task<DateTime[]> GetHolidays(DateTime startDate, DateTime endDate, string countryCode);
    }
}
