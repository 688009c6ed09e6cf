/*
 * SQLite row listing one country's holiday day numbers for a year and month as comma-separated
 * text.
 */
using SQLite;
using System.Linq;

namespace WorkingTimer.SharedObjects.Models
{
    [Table("holidays2")]
    public class Holiday
    {
        [Column("id"), PrimaryKey, AutoIncrement, NotNull]
        public long Id { get; set; }

        [Column("year"), NotNull]
        public int Year { get; set; }

        [Column("month"), NotNull]
        public int Month { get; set; }

        [Column("country_code"), NotNull]
        public string CountryCode { get; set; }

        [Column("holidays")]
        public string Holidays { get; set; }

        [Ignore]
        public int[] HolidayData
        {
            // "1,6,25" parses to [1,6,25], and null or empty text gives an empty array. Any
            // non-numeric entry makes int.Parse throw.
            get
            {
                if (!string.IsNullOrEmpty(Holidays))
                    return Holidays.Split(',').Select(x => int.Parse(x)).ToArray();
                else
                    return new int[0];
            }
            set
            {
                // [1,6] is stored as "1,6", and an empty array is stored as an empty string.
                Holidays = string.Join(",", value);
            }
        }
    }
}
