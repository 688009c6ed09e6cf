using System;

namespace WorkingTimer.Core.Events
{
    /// <summary>
    /// The company's details, as the company store writes them when a company is created or
    /// modified.
    /// </summary>
    public abstract class CompanyDetailsEvent : CompanyEvent
    {
        protected CompanyDetailsEvent(Guid companyGuid, string eventType, long accountId)
            : base(companyGuid, eventType, accountId) { }

        //Required for serialization/deserialization
        protected CompanyDetailsEvent() { }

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
