/*
 * Contract for persisting events of one model type and tracking each event's local and server sync
 * state.
 */
using LorneVex.Core.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorneVex.Core.Mobile.Interfaces
{
    public interface IEventStore<TEventModel> where TEventModel : IEventDbModel
    {
        Task Save(TEventModel @event);
        
        Task<TEventModel> Get(string eventId);

        Task<IEnumerable<TEventModel>> GetServerUnsync();

        Task<IEnumerable<TEventModel>> GetLocalUnsync();

        /// <summary>
        /// Server sync is marked by the string event id, while local sync is marked by the numeric
        /// database id.
        /// </summary>
        Task MarkAsServerSync(string eventId);

        Task MarkAsLocalSync(long id);

        Task<TEventModel> GetLastSyncedEvent();

        System.Type GetEventType(string strType);
    }
}
