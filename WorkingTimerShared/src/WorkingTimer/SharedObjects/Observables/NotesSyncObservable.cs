/*
 * Async observable type publishing a whole collection of Note objects at a time.
 */
using System.Collections.Generic;
using WorkingTimer.SharedObjects.Models;
using LorneVex.Core.Implementations;

namespace WorkingTimer.SharedObjects.Observables
{
    public class NotesSyncObservable : BaseAsyncObservable<IEnumerable<Note>>
    {
    }
}
