/*
 * Dispatch contract pairing every published event with an inverse event, optionally on a given
 * SQLite connection, plus local and remote command sending.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LorneVex.Core.Interfaces;
using SQLite;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IBus
    {
        void Publish(IEvent @event, IEvent inverseEvent, SQLiteConnection? connection = null);
        void Send(ICommand command);
        
        Task PublishAsync(IEvent eventm, IEvent inverseEvent = null, SQLiteConnection? connection = null);
        /// <summary>
        /// The batch overload maps each event to its inverse, so duplicate events cannot appear as
        /// keys.
        /// </summary>
        Task PublishAsync(IDictionary<IEvent, IEvent> events, SQLiteConnection? connection = null);
        Task SendAsync(ICommand command);
        /// <summary>
        /// SendRemoteAsync reports success as a bool instead of returning a bare Task.
        /// </summary>
        Task<bool> SendRemoteAsync(ICommand command);
    }
}
