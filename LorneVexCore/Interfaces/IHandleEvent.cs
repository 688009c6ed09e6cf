using System.Threading.Tasks;

namespace LorneVex.Core.Interfaces
{
    /// <summary>
    /// The untyped entry point of an event handler; the result is HandleResult.Ok on success.
    /// </summary>
    public interface IHandleEvent
    {
        Task<long> Handle(IEvent @event);
    }
}
