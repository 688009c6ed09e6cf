/*
 * Note deletion event; the existing note's id must be passed as entityId, and the event id is
 * either supplied or freshly generated.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class NoteDeleted : NoteEvent
    {
        public NoteDeleted(Guid id, Guid profileGuid, long accountId, Guid entityId)
            : base(id, profileGuid, "NoteDeleted", accountId, entityId) { }

        public NoteDeleted(Guid profileGuid, long accountId, Guid entityId)
            : base(NewId.NextGuid(), profileGuid, "NoteDeleted", accountId, entityId) { }
        
        //Required for serialization/deserialization
        public NoteDeleted() { }
    }
}
