/*
 * Accepts CounterStateSet events and completes each one with 0, taking no other action. It is
 * built with a CountingStateChangedObservable and an Identity, which it holds in read-only fields.
 */
using System;
using System.Threading.Tasks;
using WorkingTimerApp.Core.Observables;
using WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class CounterStateSetEventHandler : BaseWTEventHandler<CounterStateSet>
    {
        private readonly CountingStateChangedObservable obs;
        private readonly Identity identity;

        public override int Version => 1;

        public CounterStateSetEventHandler(CountingStateChangedObservable obs, Identity identity)
        {
            this.obs = obs;
            this.identity = identity;
        }

        public override async Task<long> Handle(CounterStateSet @event)
        {
            return 0;
        }
    }
}
