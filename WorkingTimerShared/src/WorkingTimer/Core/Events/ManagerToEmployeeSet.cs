/*
 * Event naming the manager set for an employee and the relation type. The full constructor passes
 * its own class name to the base event as a string.
 */
using System;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Events
{
    public class ManagerToEmployeeSet : CompanyEmployeeEvent
    {
        public ManagerToEmployeeSet() { }

        public ManagerToEmployeeSet(Guid entityId, Guid companyId, long accountId)
            : base(entityId, companyId, nameof(ManagerToEmployeeSet), accountId)
        {
        }

        public string ManagerId { get; set; }
        public EmployeeRelationTypes Type { get; set; }
    }
}
