/*
 * Company-employee event recording that an employee confirmed, with its type string fixed to
 * "CompanyEmployeeConfirmed".
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CompanyEmployeeConfirmed : CompanyEmployeeEvent
    {
        public CompanyEmployeeConfirmed(Guid entityId, Guid companyId, long accountId)
            : base(entityId, companyId, "CompanyEmployeeConfirmed", accountId) { }
        
        //Required for serialization/deserialization
        public CompanyEmployeeConfirmed() { }
        
        /// <summary>
        /// Neither constructor sets this; the caller assigns it after construction.
        /// </summary>
        public string Email { get; set; }
    }
}
