/*
 * Note creation event whose constructor generates two fresh ids: one for the event and one for the
 * new note, which becomes EntityId.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class NoteCreated : NoteEvent
    {
        public string Content { get; set; } = "";

        public NoteCreated(Guid profileGuid, long accountId)
            : base(NewId.NextGuid(), profileGuid, "NoteCreated", accountId, NewId.NextGuid()) { }

        //Required for serialization/deserialization
        public NoteCreated() { }
    }
}
