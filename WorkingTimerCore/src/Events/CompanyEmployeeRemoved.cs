/*
 * Company-employee event for removing an employee; it carries only the inherited identifiers and
 * the type "CompanyEmployeeRemoved".
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CompanyEmployeeRemoved : CompanyEmployeeEvent
    {
        public CompanyEmployeeRemoved(Guid entityId, Guid companyId, long accountId)
            : base(entityId, companyId, "CompanyEmployeeRemoved", accountId) { }
        
        //Required for serialization/deserialization
        public CompanyEmployeeRemoved() { }
    }
}
