/*
 * Base row in period_info for per-profile data at year, month or day level, with free-form Info
 * text. DayInfo and MonthInfo map to the same table.
 */
using SQLite;
using System;
using WorkingTimer.Core.Models;

namespace WorkingTimer.SharedObjects.Models
{
    [Table("period_info")]
    public class PeriodInfo
    {
        [Column("id"), PrimaryKey, AutoIncrement, NotNull]
        public int Id { get; set; }
        [Column("year"), NotNull]
        public int Year { get; set; }
        [Column("month"), NotNull]
        public int Month { get; set; } // month 0 = year, month >0 = month
        [Column("day"), NotNull]
        public int Day { get; set; } // day 0 = month, day >0 = day
        [Column("profile_id"), NotNull]
        public long ProfileId { get; set; }

        /// <summary>
        /// Not stored; the row links to its profile only through ProfileId.
        /// </summary>
        [Ignore]
        public Guid ProfileGuid { get; set; }

        [Column("info")]
        public string Info { get; set; }

        public PeriodInfo()
        {

        }

        /// <summary>
        /// Month and day default to 0, so passing only a profile id and year yields a whole-year
        /// row.
        /// </summary>
        public PeriodInfo(long profileId, int year, int month = 0, int day = 0)
        {
            Year = year;
            Month = month;
            Day = day;
            ProfileId = profileId;
        }
    }
}
