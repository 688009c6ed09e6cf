/*
 * Company-created event: CompanyDetailsEvent's fields, tagged with its own class name as event
 * type.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CompanyCreated : CompanyDetailsEvent
    {
        public CompanyCreated(Guid companyGuid, long accountId)
            : base(companyGuid, nameof(CompanyCreated), accountId) { }

        //Required for serialization/deserialization
        public CompanyCreated() { }
    }
}
