/*
 * Passes note reads, writes and deletes straight through to the notes store.
 */
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.Logic
{
    public class NoteManager
    {
        readonly INotesStore _dataSource;

        public NoteManager(INotesStore store)
        {
            _dataSource = store;
        }

        public Task SetNote(Note note)
        {
            return _dataSource.SetNote(note);
        }

        public Task DeleteNote(Note note)
        {
            // Only the note's Id reaches the store, so a null note throws here.
            return _dataSource.DeleteNote(note.Id);
        }

        public Task<Note> GetNoteByDay(int day, int month, int year, long profileId)
        {
            return _dataSource.GetNoteByDay(day, month, year, profileId);
        }
    }
}
