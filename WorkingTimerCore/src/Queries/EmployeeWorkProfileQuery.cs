/*
 * Query for one employee's work profile, chosen by employee Guid.
 */
using LorneVex.Core.Interfaces;
using System;

namespace WorkingTimer.Core.Queries
{
    public class EmployeeWorkProfileQuery : IQuery
    {
        public Guid EmployeeId { get; set; }
    }
}
