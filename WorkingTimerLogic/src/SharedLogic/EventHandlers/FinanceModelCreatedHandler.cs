/*
 * Completes every FinanceModelCreated event at once with 0 and stores nothing. Its Version is 10,
 * where the other handlers report 1.
 */
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.Shared.EventHandlers;

namespace WorkingTimer.SharedLogic.EventHandlers
{
    public class FinanceModelCreatedHandler : BaseWTEventHandler<FinanceModelCreated>
    {
        public override int Version => 10;

        public override Task<long> Handle(FinanceModelCreated @event)
        {
            return Task.FromResult(0L);

        }
    }
}
