/*
 * Query that loads one company employee by a string id.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Queries
{
    public class LoadCompanyEmployeeQuery : IQuery
    {
        public string EmployeeId { get; set; }
    }
}
