using System;

namespace WorkingTimer.Core.Events
{
    /// <summary>
    /// An employee joined a company; Name joins the first and last name.
    /// </summary>
    public class CompanyEmployeeAdded : CompanyEmployeeEvent
    {
        public CompanyEmployeeAdded(Guid entityId, Guid companyId, long accountId)
            : base(entityId, companyId, nameof(CompanyEmployeeAdded), accountId) { }

        //Required for serialization/deserialization
        public CompanyEmployeeAdded() { }

        public string Email { get; set; }
        public string Name { get; set; }
    }
}
