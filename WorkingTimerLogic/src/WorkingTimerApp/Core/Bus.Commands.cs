/*
 * Gives Bus a constructor that also takes the command store, chaining to its other constructor,
 * and SendAsync, which stores a command only when the API gate did not take it.
 */
using System;
using System.Threading.Tasks;
using LorneVex.Core.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using Newtonsoft.Json;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;

namespace WorkingTimerApp.Core
{
    /// <summary>
    /// Commands go to the server through the API gate; a command the gate could not deliver is
    /// kept in the command store.
    /// </summary>
    public partial class Bus
    {
        readonly ICommandStore _commandStore;

        public Bus(IWTEventStore store, IMetadataProvider metadataProvider, Identity identity,
            IUnsyncedEventsHandler unsyncedEventsHandler, ISendEvent eventSender, IAnalytics analytics, CqrsApiGate cqrsApiGate,
            ICommandStore commandStore)
            : this(store, metadataProvider, identity, unsyncedEventsHandler, eventSender, analytics, cqrsApiGate)
        {
            _commandStore = commandStore;
        }

        public async Task SendAsync(ICommand command)
        {
            // A true result ends the call; false falls through to storing, while an exception from
            // the gate escapes and nothing is stored.
            if (await _cqrsApiGate.SendCommand(command))
                return;
            // The row names the command's runtime type beside its Json.NET text, so the JSON's
            // concrete class is known; the timestamp is the failed attempt's time in Unix ms.
            await _commandStore.AddCommand(new CommandDbModel
            {
                CommandType = command.GetType().Name,
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Data = JsonConvert.SerializeObject(command)
            });
        }
    }
}
