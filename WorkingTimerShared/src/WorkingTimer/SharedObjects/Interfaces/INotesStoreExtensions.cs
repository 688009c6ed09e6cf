/*
 * Adds an overload that deletes a note by passing its Id and the event flag on to the store's own
 * delete method.
 */
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Enums;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public static class INotesStoreExtensions
    {
        public static Task DeleteNote(this INotesStore notesStore, Note note, bool isFromEvent = false) => notesStore.DeleteNote(note.Id, isFromEvent);
    }
}
