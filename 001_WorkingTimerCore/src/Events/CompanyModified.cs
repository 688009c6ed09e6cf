using System;

namespace WorkingTimer.Core.Events
{
    /// <summary>
    /// The company's details, as the company store writes them.
    /// </summary>
    public class CompanyModified : CompanyEvent
    {
        public CompanyModified(Guid companyGuid, long accountId)
            : base(companyGuid, nameof(CompanyModified), accountId) { }

        //Required for serialization/deserialization
        public CompanyModified() { }

        public string Name { get; set; }
        public string Email { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string IC { get; set; }
        public string Street { get; set; }
        public string Street2 { get; set; }
        public string Zip { get; set; }
        public string VAT { get; set; }
        public string Phone { get; set; }
    }
}
