using System;
using System.Linq;

namespace LorneVex.WorkingTimer.Core.Models
{
    /// <summary>
    /// Holidays for one country and month, stored as text.
    /// </summary>
    public class Holiday
    {
        public int Id { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public string CountryCode { get; set; }

        /// <summary>
        /// Holidays described as comma separated array of days, eq: "1,6"
        /// </summary>
        public string Holidays { get; set; }

        /// <summary>
        /// Sorted array of days, in which are holidays in given month
        /// </summary>
        public int[] HolidaysData
        {
            get
            {
                // Null text gives a null array, not an empty one.
                if (Holidays != null)
                {
                    // Parsed again on every read, and returned in the order stored. For example,
                    // "1,6" gives [1, 6].
                    return Holidays.Split(',').Select(x => int.Parse(x)).ToArray();
                }

                return null;
            }

            set
            {
                // A null or empty array is stored as null text, so reading it back gives null, not
                // an empty array.
                Holidays = value == null || value.Length == 0 ? null : String.Join(",", value);
            }
        }
    }
}
