/*
 * Query that selects a company by its id, given as a string.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Queries
{
    public class CompanyQuery : IQuery
    {
        public string CompanyId { get; set; }
    }
}
