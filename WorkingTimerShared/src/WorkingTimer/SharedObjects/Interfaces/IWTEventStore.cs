/*
 * Extends the generic event store with inverse events, lookup by id and local-sync marking.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LorneVex.Core.Mobile.Interfaces;
using SQLite;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IWTEventStore : IEventStore<EventDbModel>
    {
        /// <summary>
        /// Every saved event is stored with its inverse counterpart, matching IBus.Publish.
        /// </summary>
        Task Save(EventDbModel @event, InverseEventDbModel inverseEvent, bool isMoving = false,
            SQLiteConnection connection = null);

        Task<List<InverseEventDbModel>> GetInverseEvents(string[] eventIds);

        Task<EventDbModel> Get(long id);

        Task<List<EventDbModel>> GetEventsFromId(long id);
        /// <summary>
        /// Drops inverse events tied to an invalid event id, optionally on a caller's connection.
        /// </summary>
        Task ClearUselessInverseEvents(long invalidEventId, SQLiteConnection conn = null);
        Task MarkAsLocalSync(long id, SQLiteConnection conn);
        Task DeleteEvent(long id);
        Task<bool> ContainsEventWithId(string eventId);
    }
}
