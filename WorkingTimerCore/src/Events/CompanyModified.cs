/*
 * Company-modified event: CompanyCreated's detail fields, told apart only by its class name as
 * event type.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CompanyModified : CompanyDetailsEvent
    {
        public CompanyModified(Guid companyGuid, long accountId)
            : base(companyGuid, nameof(CompanyModified), accountId) { }

        //Required for serialization/deserialization
        public CompanyModified() { }
    }
}
