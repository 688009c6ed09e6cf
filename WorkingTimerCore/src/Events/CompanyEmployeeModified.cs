/*
 * Employee-modified event, keyed by employee entity id and company id, with its own class name as
 * event type.
 */
using System;

namespace WorkingTimer.Core.Events
{
    /// <summary>
    /// An employee's contact details changed.
    /// </summary>
    public class CompanyEmployeeModified : CompanyEmployeeEvent
    {
        public CompanyEmployeeModified(Guid entityId, Guid companyId, long accountId)
            : base(entityId, companyId, nameof(CompanyEmployeeModified), accountId) { }

        //Required for serialization/deserialization
        public CompanyEmployeeModified() { }

        public string Email { get; set; }
        /// <summary>
        /// Unlike the joined Name of CompanyEmployeeAdded, the names come split here.
        /// </summary>
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
