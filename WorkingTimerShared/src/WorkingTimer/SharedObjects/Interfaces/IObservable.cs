/*
 * Keyed subscription registry that can notify callbacks for single items or batches.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IObservable<T>
    {
        /// <summary>
        /// Each subscription is registered under a key, and Unsubscribe removes it by that same
        /// key.
        /// </summary>
        void Subscribe(string key, System.Func<T, Task> callback);
        void SubscribeBatch(string key, System.Func<IEnumerable<T>, Task> callback);
        void Unsubscribe(string key);
        Task Notify(T data, bool isBatch = false);
        Task Notify();
        Task NotifyBatch();
    }
}
