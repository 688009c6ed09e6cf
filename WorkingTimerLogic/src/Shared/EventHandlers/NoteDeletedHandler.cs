/*
 * Applies a note-deleted event by finding the profile's note for the event's date, deleting it
 * through the store with the handler's connection, and then notifying note observers with the
 * deleted note.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.Shared.EventHandlers
{
    public class NoteDeletedHandler : BaseWTEventHandler<NoteDeleted>
    {
        readonly INotesStore _noteStore;
        readonly IProfileStore _profileStore;
        readonly NotesSyncObservable _noteObs;

        public override int Version => 1;

        public NoteDeletedHandler(INotesStore noteStore, IProfileStore profileStore,
            NotesSyncObservable noteObs)
        {
            _noteStore = noteStore;
            _profileStore = profileStore;
            _noteObs = noteObs;
        }

        public override async Task<long> Handle(NoteDeleted @event)
        {
            var profile = await _profileStore.GetProfile(@event.ProfileGuid);
            if (profile == null)
            {
                return 1;
            }

            // Month is shifted by one, as in the create and modify handlers, so this lookup finds
            // the notes they stored.
            var note = await this._noteStore.GetNoteByDay(@event.Day,
                (@event.Month + 1), @event.Year, profile.Id);

            if (note != null)
            {
                await this._noteStore.DeleteNote(note.Id, isFromEvent: true, connection: DbConnection);
                await this._noteObs.Notify(new List<Note> { note }, isLocal: true);
            }

            // A missing note is not an error: the handler still returns 0 and sends no
            // notification. Only an unknown profile returns 1.
            return 0;
        }
    }
}
