/*
 * Applies a note-created event. It finds the profile by GUID and looks up that profile's note for
 * the event's date, creating one if none exists. It then sets the content from the event, saves
 * the note with the handler's connection and notifies note observers with that single note. It
 * returns 1 for an unknown profile, otherwise 0.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class NoteCreatedHandler : BaseWTEventHandler<NoteCreated>
    {
        readonly INotesStore _noteStore;
        readonly IProfileStore _profileStore;
        readonly NotesSyncObservable _noteObs;

        public override int Version => 1;

        public NoteCreatedHandler(INotesStore noteStore, IProfileStore profileStore, 
            NotesSyncObservable noteObs)
        {
            _noteStore = noteStore;
            _profileStore = profileStore;
            _noteObs = noteObs;
        }

        public override async Task<long> Handle(NoteCreated @event)
        {
            var profile = await _profileStore.GetProfile(@event.ProfileGuid);
            if (profile == null)
            {
                return 1;
            }

            // The event month is shifted by one before lookup and storage, so an event Month of 0
            // is queried and stored as 1. The new note below uses the same shift so that later
            // lookups match it.
            var note = await _noteStore.GetNoteByDay(@event.Day,
                (@event.Month + 1), @event.Year, profile.Id);

            if (note == null)
            {
                note = new Note()
                {
                    Day = @event.Day,
                    Month = (@event.Month + 1),
                    Year = @event.Year,
                    ProfileId = profile.Id,
                    ProfileGuid = profile.ProfileGuid
                };
            }

            note.Content = @event.Content;
            await this._noteStore.SetNote(note, isForce: false, isFromEvent: true, connection: DbConnection);
            await _noteObs.Notify(new List<Note> { note }, isLocal: true);
            return 0;
        }
    }
}
