/*
 * Base for these event handlers, adding a settable SQLite connection that subclasses pass to
 * stores when they apply an event.
 */
using LorneVex.Core.Implementations;
using LorneVex.Core.Interfaces;
using SQLite;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.Shared.EventHandlers
{
    public abstract class BaseWTEventHandler<T> : BaseEventHandler<T>, IHandle, IHandleEvent
        where T : IEvent
    {
        public SQLiteConnection DbConnection { get; set; }
    }
}
