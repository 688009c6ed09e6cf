/*
 * Query for the holidays in one month of a year for a country code.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Queries
{
    public class LoadHolidaysQuery : IQuery
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public string CountryCode { get; set; }
    }
}
