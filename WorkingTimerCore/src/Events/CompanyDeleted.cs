/*
 * Company event marking a deletion; it adds no fields, so only the inherited CompanyEvent
 * identifiers travel with it.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CompanyDeleted : CompanyEvent
    {
        public CompanyDeleted(Guid companyGuid, long accountId)
            : base(companyGuid, "CompanyDeleted", accountId) { }
        
        //Required for serialization/deserialization
        public CompanyDeleted() { }
    }
}
