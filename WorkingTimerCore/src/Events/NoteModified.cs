/*
 * Note edit event carrying the new Content, which defaults to an empty string rather than null.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class NoteModified : NoteEvent
    {
        public string Content { get; set; } = string.Empty;

        public NoteModified(Guid id, Guid profileGuid, long accountId, Guid entityId)
            : base(id, profileGuid, "NoteModified", accountId, entityId) { }

        /// <summary>
        /// Generates a fresh event id; entityId must be the existing note's id.
        /// </summary>
        public NoteModified(Guid profileGuid, long accountId, Guid entityId)
            : base(NewId.NextGuid(), profileGuid, "NoteModified", accountId, entityId) { }

        //Required for serialization/deserialization
        public NoteModified() { }
    }
}
