/*
 * Company-employee event assigning a manager to an employee; ManagerId and the relation Type are
 * set after construction.
 */
using System;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Events
{
    public class ManagerToEmployeeSet : CompanyEmployeeEvent
    {
        //Required for serialization/deserialization
        public ManagerToEmployeeSet() { }
        /// <summary>
        /// Fixes the type string to "ManagerToEmployeeSet".
        /// </summary>
        public ManagerToEmployeeSet(Guid entityId, Guid companyId, long accountId)
            : base(entityId, companyId, "ManagerToEmployeeSet", accountId) { }

        public Guid ManagerId { get; set; }

        public EmployeeRelationTypes Type { get; set; }
    }
}
