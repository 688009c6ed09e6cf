/*
 * A named employee position belonging to a company by int id, with an entity Guid and an optional
 * last event id.
 */
using System;

namespace WorkingTimer.Core.Models
{
    public class EmployeePosition
    {
        public int Id { get; set; }
        public Guid EntityId { get; set; }
        public Guid? LastEventId { get; set; }
        public string Name { get; set; }
        public int CompanyId { get; set; }
    }
}
