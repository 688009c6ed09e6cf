/*
 * Query whose only parameter is the year, given as an int.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimerApp.Core.Queries
{
    public class YearStatsQuery : IQuery
    {
        public int Year { get; set; }
    }
}
