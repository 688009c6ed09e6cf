/*
 * Stores holidays per country, year and month, with each Holiday row holding the day numbers of
 * one month. The day numbers for one month can be read directly, or a date range can be expanded
 * into holiday dates with each month loaded at most once. Set inserts a month's row or replaces
 * the holidays of the existing one.
 */
using LorneVex.Core.Mobile.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.Stores
{
    public class HolidayStore : BaseStore, IHolidayStore
    {
        public HolidayStore(ISQLite sql) : base(sql)
        {
        }

        /// <summary>
        /// Returns null when no row exists for that month and country, which callers must tell
        /// apart from an empty array.
        /// </summary>
        public async Task<int[]> GetHolidays(int year, int month, string countryCode)
        {
            var holidays = await dbHelper.GetAsyncDB().FindAsync<Holiday>(h => h.Month == month && h.Year == year && h.CountryCode == countryCode);

            return holidays?.HolidayData;
        }

        public async Task<DateTime[]> GetHolidays(DateTime startDate, DateTime endDate, string countryCode)
        {
            var holidaysData = new List<DateTime>();
            // A cache that lives for one call, keyed by (year, month), so each month is queried
            // once. A month with no row is stored as an empty array and is not queried again.
            var monthHolidayData = new Dictionary<(int year, int month), int[]>();

            // Only the date parts are compared, so a time of day on either bound still leaves the
            // end date included and no later date.
            while (startDate.Date <= endDate.Date)
            {
                // From 30 Jan to 2 Feb, January is queried on 30 Jan and February on 1 Feb, while
                // 31 Jan and 2 Feb are served from the cache.
                var key = (startDate.Year, startDate.Month);
                if (monthHolidayData.ContainsKey(key))
                {
                    if (monthHolidayData[key].Contains(startDate.Day))
                    {
                        // Result dates are midnight with an unspecified Kind, whatever the time or
                        // Kind of the input.
                        holidaysData.Add(new DateTime(startDate.Year, startDate.Month, startDate.Day));
                    }

                    startDate = startDate.AddDays(1);
                }
                else
                {
                    var holidays = await dbHelper.GetAsyncDB().FindAsync<Holiday>(h => h.Month == startDate.Month && h.Year == startDate.Year && h.CountryCode == countryCode);
                    monthHolidayData[key] = holidays?.HolidayData ?? Array.Empty<int>();

                    if (monthHolidayData[key].Contains(startDate.Day))
                    {
                        holidaysData.Add(new DateTime(startDate.Year, startDate.Month, startDate.Day));
                    }

                    startDate = startDate.AddDays(1);
                }
            }

            return holidaysData.ToArray();
        }

        /// <summary>
        /// An upsert keyed by month, year and country.
        /// </summary>
        public async Task Set(Holiday holiday)
        {
            var db = dbHelper.GetAsyncDB();

            var existHoliday = await db.FindAsync<Holiday>(h => h.Month == holiday.Month && h.Year == holiday.Year && h.CountryCode == holiday.CountryCode);
            if (existHoliday == null)
            {
                await db.InsertAsync(holiday);
            }
            else
            {
                // The existing row keeps its key and takes only the new Holidays value.
                existHoliday.Holidays = holiday.Holidays;
                await db.UpdateAsync(existHoliday);
            }
        }
    }
}
