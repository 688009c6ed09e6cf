/*
 * Applies a note-modified event as an upsert. It finds the profile's note for the event's date,
 * creates one when none exists, replaces its content, saves it and notifies note observers. It
 * returns 1 when the profile GUID is unknown, otherwise 0.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class NoteModifiedHandler : BaseWTEventHandler<NoteModified>
    {
        readonly INotesStore _noteStore;
        readonly IProfileStore _profileStore;
        readonly NotesSyncObservable _noteObs;

        public override int Version => 1;

        public NoteModifiedHandler(INotesStore noteStore, IProfileStore profileStore, 
            NotesSyncObservable noteObs)
        {
            _noteStore = noteStore;
            _profileStore = profileStore;
            _noteObs = noteObs;
        }

        public override async Task<long> Handle(NoteModified @event)
        {
            var profile = await _profileStore.GetProfile(@event.ProfileGuid);
            if (profile == null)
            {
                return 1;
            }

            // The event Month plus one is used both for the lookup and for a new note; for
            // example, event Month 11 targets stored month 12.
            var note = await _noteStore.GetNoteByDay(@event.Day,
                (@event.Month + 1), @event.Year, profile.Id);
            if (note == null)
            {
                note = new Note()
                {
                    Day = @event.Day,
                    Month = (@event.Month + 1),
                    Year = @event.Year,
                    ProfileId = profile.Id
                };
            }

            // ProfileGuid is refreshed on found notes as well as new ones, so a stored note
            // without it gets it when modified.
            note.ProfileGuid = profile.ProfileGuid;
            note.Content = @event.Content;
            await this._noteStore.SetNote(note, isForce: false, isFromEvent: true, connection: DbConnection);
            await this._noteObs.Notify(new List<Note> {note}, isLocal: true);

            return 0;
        }
    }
}
