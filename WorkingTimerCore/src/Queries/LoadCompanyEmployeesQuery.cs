/*
 * Query that loads a company's employees by a string company id.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Queries
{
    public class LoadCompanyEmployeesQuery : IQuery
    {
        public string CompanyId { get; set; }
    }
}
