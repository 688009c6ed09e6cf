/*
 * Profile event recording a change of the profile's company, with the company id and name assigned
 * after construction.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class ProfileCompanyModified : ProfileEvent
    {
        public ProfileCompanyModified(Guid eventId, Guid profileGuid, Guid id, long accountId) 
            : base(eventId, "ProfileCompanyModified", profileGuid, id, accountId) { }

        /// <summary>
        /// Uses the profile guid as both ProfileGuid and EntityId, and generates a new event id.
        /// </summary>
        public ProfileCompanyModified(Guid profileGuid, long accountId)
            : base(NewId.NextGuid(), "ProfileCompanyModified", profileGuid, profileGuid, accountId) { }

        //Required for serialization/deserialization
        public ProfileCompanyModified() { }

        public Guid CompanyId { get; set; }

        public string CompanyName { get; set; }
    }
}
