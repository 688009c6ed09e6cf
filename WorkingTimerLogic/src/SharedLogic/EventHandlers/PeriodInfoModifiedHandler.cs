/*
 * Completes each PeriodInfoModified event synchronously with an already finished task holding 0,
 * and makes no store call or notification.
 */
using System.Threading.Tasks;
using LorneVex.WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class PeriodInfoModifiedHandler : BaseWTEventHandler<PeriodInfoModified>
    {
        public override int Version => 1;

        public override Task<long> Handle(PeriodInfoModified @event)
        {
            return Task.FromResult(0L);
        }
    }
}
