/*
 * Event handler contract that exposes its SQLite connection and a version number.
 */
using LorneVex.Core.Interfaces;
using SQLite;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IHandle : IHandleEvent
    {
        SQLiteConnection DbConnection { get; set; }
        int Version { get; }
    }
}
