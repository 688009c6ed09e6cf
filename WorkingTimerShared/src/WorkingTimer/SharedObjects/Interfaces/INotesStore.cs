/*
 * Store contract for notes, looked up by day and profile.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface INotesStore
    {
        /// <summary>
        /// Writes and deletes take isFromEvent and an optional connection, so they can run inside
        /// an event handler's transaction.
        /// </summary>
        Task SetNote(Note note, bool isForce = false, bool isFromEvent = false, SQLiteConnection? connection = null);
        Task<IEnumerable<Note>> GetAllNotes();
        Task DeleteNote(long noteId, bool isFromEvent = false, SQLiteConnection? connection = null);
        Task DeleteAllNotes(SQLiteConnection conn);
        Task<Note> GetNoteByDay(int day, int month, int year, long profileId);
        Task SyncOldData();
    }
}
