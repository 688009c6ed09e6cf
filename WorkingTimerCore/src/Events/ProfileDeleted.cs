/*
 * Profile deletion event; the event id is supplied or freshly generated, and both constructors
 * take the profile guid and entity id separately.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class ProfileDeleted : ProfileEvent
    {
        public ProfileDeleted(Guid eventId, Guid profileGuid, Guid id, long accountId) 
            : base(eventId, "ProfileDeleted", profileGuid, id, accountId) { }

        public ProfileDeleted(Guid profileGuid, Guid id, long accountId) 
            : base(NewId.NextGuid(), "ProfileDeleted", profileGuid, id, accountId) { }

        //Required for serialization/deserialization
        public ProfileDeleted() { }
    }
}
