using System.Threading.Tasks;
using LorneVex.Core.Interfaces;

namespace LorneVex.Core.Implementations
{
    /// <summary>
    /// A handler of one event type; the untyped entry point passes the event on as T.
    /// </summary>
    public abstract class BaseEventHandler<T> : IHandleEvent where T : IEvent
    {
        public abstract int Version { get; }

        public abstract Task<long> Handle(T @event);

        public Task<long> Handle(IEvent @event) => Handle((T)@event);
    }
}
