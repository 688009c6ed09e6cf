/*
 * Link row assigning an employee to a position by integer ids, with an optional last event id.
 */
using System;

namespace WorkingTimer.Core.Models.Companies
{
    public class EmployeeToPosition
    {
        public int Id { get; set; }
        public int EmployeePositionId { get; set; }

        public int EmployeeId { get; set; }

        public Guid? LastEventId { get; set; }
    }
}
