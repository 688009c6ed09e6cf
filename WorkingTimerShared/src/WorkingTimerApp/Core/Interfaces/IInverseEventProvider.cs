/*
 * Declares an asynchronous mapping from an event record to an inverse event record.
 */
namespace WorkingTimerApp.Core.Interfaces
{
    using WorkingTimer.SharedObjects.Models;
    using WorkingTimerApp.Core.Models;

    public interface IInverseEventProvider
    {
        System.Threading.Tasks.Task<InverseEventDbModel> Provide(EventDbModel model);
    }
}
