using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorneVex.Core.Interfaces
{
    /// <summary>
    /// Keyed subscribers, with single-item and batch callbacks. Reusing a key replaces that
    /// subscription. A value notified with isLocal set is held until NotifyBatch.
    /// </summary>
    public interface IAsyncObservable<T>
    {
        void Subscribe(string key, Func<T, Task> callback);
        void SubscribeBatch(string key, Func<IEnumerable<T>, Task> callback);
        void Unsubscribe(string key);
        Task Notify(T data, bool isLocal = false);
        Task Notify();
        Task NotifyBatch();
    }
}
