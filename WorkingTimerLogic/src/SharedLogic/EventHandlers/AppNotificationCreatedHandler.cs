/*
 * Passes the EntityId of each AppNotificationCreated event to the ObservableProvider, which raises
 * an AppNotificationObservable notification keyed by that Guid. A null event throws
 * ArgumentNullException before anything is raised, and a handled event returns 0.
 */
using System;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimerApp.Core.Observables;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class AppNotificationCreatedHandler : BaseWTEventHandler<AppNotificationCreated>
    {
        private readonly ObservableProvider _provider;

        public AppNotificationCreatedHandler(ObservableProvider provider)
        {
            _provider = provider;
        }

        public override int Version => 1;

        public override async Task<long> Handle(AppNotificationCreated @event)
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            await _provider.RaisNotification<AppNotificationObservable, Guid>(@event.EntityId);

            return 0;
        }
    }
}
