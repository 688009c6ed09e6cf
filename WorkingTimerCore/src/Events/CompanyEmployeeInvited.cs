/*
 * Company-employee event for an invitation, carrying the invited email and an invitation hash that
 * are set after construction.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CompanyEmployeeInvited : CompanyEmployeeEvent
    {
        public CompanyEmployeeInvited(Guid entityId, Guid companyId, long accountId)
            : base(entityId, companyId, "CompanyEmployeeInvited", accountId) { }
        
        //Required for serialization/deserialization
        public CompanyEmployeeInvited() { }
        
        public string EmployeeEmail { get; set; }
        
        /// <summary>
        /// The constructor does not fill this, so it stays null unless the caller assigns it.
        /// </summary>
        public string InvitationHash { get; set; }
    }
}
