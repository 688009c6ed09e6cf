/*
 * Maps a profile row of the SQLite "profile" table and derives settings from its stored columns.
 * The per-weekday hours are kept as one comma-separated string column and exposed as a dictionary
 * through an ignored property. Flag properties read single bits of WorkDaysFlags. IsProject is
 * true whenever Worktime is zero. ToString gives a multi-line debug view and ToCSVString writes
 * one comma-separated line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SQLite;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.SharedObjects.Models
{
    [Table("profile")]
    public class Profile
    {
        [Column("id"), PrimaryKey, AutoIncrement, NotNull]
        public long Id { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("worktime")]
        public long Worktime { get; set; }
        [Column("break")]
        public long BreakTime { get; set; }
        
        /// <summary>
        /// Backing value for TimeRound. The setter stores any value unchanged, but the getter
        /// reports 1 for anything outside 1..59, so a stored 0 or 60 reads back as 1, and that is
        /// also what ToString and ToCSVString emit.
        /// </summary>
        Int64 _round = 1;
        [Column("time_round")]
        public Int64 TimeRound { get
            {
                if (_round > 0 && _round < 60)
                    return _round;
                return 1;
            } set
            {
                _round = value;
            } }

        [Column("cash")]
        public double CashPerHour { get; set; } = 1;
        [Column("holidays")]
        public long Holidays { get; set; }
        [Column("is_selected")]
        public bool IsSelected { get; set; }
        [Column("planned_in")]
        public long PlannedIn { get; set; }
        [Column("planned_out")]
        public long PlannedOut { get; set; }
        [Column("work_period")]
        public int WorkPeriod { get; set; }
        [Column("week_start")]
        public int WeekStartDay { get; set; }
        [Column("workdays_flags")]
        public WorkDayFlags WorkDaysFlags { get; set; }
        [Column("account_id")]
        public long AccountId { get; set; }
        [Column("profile_id")]
        public Guid ProfileGuid { get; set; }
        [Column("currency")]
        public string Currency { get; set; }
        [Column("overtime_fund_retention"), Obsolete("Not needed anymore")]
        public int OvertimeFundRetention { get; set; }
        [Column("country")]
        public string Country { get; set; }
        [Column("sick_days")]
        public int SickDays { get; set; }
        [Column("profile_type")]
        public ProfileType Type { get; set; }
        [Column("work_hours_per_day")]
        public string WorkHoursPerDayStr { get; set; }
        [Ignore]
        public IDictionary<System.DayOfWeek, int> WorkHoursPerDay
        {
            get
            {
                if (string.IsNullOrEmpty(WorkHoursPerDayStr))
                    return GetEmptyWorkHours();

                // Keys come from this counter, so the first item is DayOfWeek 0 (Sunday) and the
                // rest follow in enum order. An empty item becomes -1, so "-1,8,8,8,8,8,-1" gives
                // Sunday -1, Monday to Friday 8 and Saturday -1.
                int i = 0;
                try
                {
                    return WorkHoursPerDayStr.Split(',').ToDictionary(_ => (System.DayOfWeek)(i++), x => string.IsNullOrEmpty(x) ? -1 : int.Parse(x));
                }
                catch
                {
                    // Any non-numeric item makes int.Parse throw, and the whole result falls back
                    // to all days at -1 rather than a partial map.
                    return GetEmptyWorkHours();
                }
            }
            set
            {
                // Sorting by key writes Sunday first, which matches the order the getter assigns,
                // so a dictionary written here reads back with the same keys.
                WorkHoursPerDayStr = string.Join(",", value.OrderBy(x => x.Key).Select(x => x.Value));
            }
        }
        [Column("company_id")]
        public Guid CompanyId { get; set; }
        [Column("company_name")]
        public string CompanyName { get; set; }
        [Ignore]
        public bool IsProject => Worktime == 0;
        [Ignore]
        public bool IsWeekendOvertime => WorkDaysFlags.HasFlag(WorkDayFlags.WeekendOvertime);
        [Ignore]
        public bool IsWeekendWorkDay => WorkDaysFlags.HasFlag(WorkDayFlags.WeekendWorkDay);
        [Ignore]
        public bool IsHolidayOvertime => WorkDaysFlags.HasFlag(WorkDayFlags.HolidayOvertime);
        [Ignore]
        public bool IsHolidayWorkDay => WorkDaysFlags.HasFlag(WorkDayFlags.HolidayWorkDay);
        [Ignore]
        public bool IsFirstProfile { get; set; }

        public override string ToString()
        {
            return
                Name +
                "\nid: " + Id +
                "\nworktime: " + Worktime +
                "\nbreak: " + BreakTime +
                "\nplanned in: " + PlannedIn +
                "\nplanned out: " + PlannedOut +
                "\ntime rounding: " + TimeRound +
                "\ncash per hour: " + CashPerHour +
                "\nselected: " + (IsSelected ? "true" : "false") + "\n";
        }

        public string ToCSVString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Id);
            sb.Append(",");
            sb.Append(Name);
            sb.Append(",");
            sb.Append(Worktime);
            sb.Append(",");
            sb.Append(BreakTime);
            sb.Append(",");
            sb.Append(TimeRound);
            sb.Append(",");
            // Cash is written with the invariant culture so the decimal separator is always '.'
            // and does not collide with the field commas; IsSelected is written as "True" or
            // "False" by bool.ToString.
            sb.Append(CashPerHour.ToString(CultureInfo.InvariantCulture));
            sb.Append(",");
            sb.Append(Holidays);
            sb.Append(",");
            sb.Append(IsSelected);
            sb.Append(",");
            sb.Append(PlannedIn);
            sb.Append(",");
            sb.Append(PlannedOut);
            sb.Append(",");
            sb.Append(WorkPeriod);
            sb.Append(",");
            sb.Append(WeekStartDay);
            sb.Append(",");
            sb.Append((int)WorkDaysFlags);
            sb.Append(",");
            sb.Append(OvertimeFundRetention);
            sb.Append(",");
            sb.Append(SickDays);
            sb.Append("\n");

            return sb.ToString();
        }

        /// <summary>
        /// Fallback for WorkHoursPerDay: all seven days mapped to -1.
        /// </summary>
        private Dictionary<DayOfWeek, int> GetEmptyWorkHours()
        {
            Dictionary<DayOfWeek, int> dictionary = new Dictionary<DayOfWeek, int>();
            dictionary.Add(DayOfWeek.Monday, -1);
            dictionary.Add(DayOfWeek.Tuesday, -1);
            dictionary.Add(DayOfWeek.Wednesday, -1);
            dictionary.Add(DayOfWeek.Thursday, -1);
            dictionary.Add(DayOfWeek.Friday, -1);
            dictionary.Add(DayOfWeek.Saturday, -1);
            dictionary.Add(DayOfWeek.Sunday, -1);
            return dictionary;
        }
    }
}
