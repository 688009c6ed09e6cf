/*
 * Day-level PeriodInfo row in period_info whose Info column holds DayInfoContent as JSON. Content
 * deserialises Info on every read and reserialises on every write. Changing a property on a
 * fetched Content object therefore leaves Info unchanged until that object is assigned back.
 */
using Newtonsoft.Json;
using SQLite;
using LorneVex.WorkingTimer.Core.Models;

namespace WorkingTimer.SharedObjects.Models
{
    [Table("period_info")]
    public class DayInfo : PeriodInfo
    {
        [Ignore]
        public DayInfoContent Content
        {
            get => JsonConvert.DeserializeObject<DayInfoContent>(Info);
            set => Info = JsonConvert.SerializeObject(value);
        }
        public DayInfo(long profileId, int year, int month, int day, int workHours) : base(profileId, year)
        {
            Content = new DayInfoContent { WorkHours = workHours };
            Month = month;
            Day = day;
        }

        public DayInfo()
        {
        }
    }

    public class DayInfoContent
    {
        public int WorkHours { get; set; }
    }
}
