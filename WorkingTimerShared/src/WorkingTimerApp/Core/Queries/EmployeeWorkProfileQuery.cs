/*
 * Query that identifies one employee by Guid, with no other parameters.
 */
using System;
using LorneVex.Core.Interfaces;

namespace WorkingTimerApp.Core.Queries
{
    public class EmployeeWorkProfileQuery : IQuery
    {
        public Guid EmployeeId { get; set; }
    }
}
