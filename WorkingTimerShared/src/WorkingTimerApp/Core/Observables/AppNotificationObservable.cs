/*
 * Async observable whose notifications each carry a single Guid value.
 */
using System;
using LorneVex.Core.Implementations;

namespace WorkingTimerApp.Core.Observables
{
    public class AppNotificationObservable : BaseAsyncObservable<Guid>
    {
    }
}
