/*
 * Fans values out to two keyed callback maps, one taking single values and one taking lists, under
 * one lock that guards both maps and the held list. Notify either delivers at once or, with
 * isLocal, only queues the value. Immediate delivery awaits each single callback in turn, then
 * each batch callback with a one-element array. NotifyBatch later drains the queue and delivers
 * it. Callbacks run outside the lock on a copied list, so a callback may subscribe or unsubscribe
 * without deadlock, and the change takes effect from the next notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorneVex.Core.Interfaces;

namespace LorneVex.Core.Implementations
{
    /// <summary>
    /// Delivers each value to the subscribers present when it is notified. Values notified with
    /// isLocal (the handlers replaying a batch of events) are held and delivered together by
    /// NotifyBatch: one by one to Subscribe callbacks, as one list to SubscribeBatch callbacks.
    /// </summary>
    public abstract class BaseAsyncObservable<T> : IAsyncObservable<T>
    {
        /// <summary>
        /// Guards both maps and the pending list; no callback is awaited while it is held.
        /// </summary>
        readonly object _lock = new object();
        readonly Dictionary<string, Func<T, Task>> _subscribers = new Dictionary<string, Func<T, Task>>();
        readonly Dictionary<string, Func<IEnumerable<T>, Task>> _batchSubscribers = new Dictionary<string, Func<IEnumerable<T>, Task>>();
        /// <summary>
        /// Values queued by Notify with isLocal, kept in arrival order until NotifyBatch drains
        /// them.
        /// </summary>
        readonly List<T> _pending = new List<T>();

        public void Subscribe(string key, Func<T, Task> callback)
        {
            lock (_lock) _subscribers[key] = callback;
        }

        public void SubscribeBatch(string key, Func<IEnumerable<T>, Task> callback)
        {
            lock (_lock) _batchSubscribers[key] = callback;
        }

        public void Unsubscribe(string key)
        {
            lock (_lock)
            {
                _subscribers.Remove(key);
                _batchSubscribers.Remove(key);
            }
        }

        public async Task Notify(T data, bool isLocal = false)
        {
            if (isLocal)
            {
                lock (_lock) _pending.Add(data);
                return;
            }
            foreach (var callback in Snapshot(_subscribers))
                await callback(data);
            var single = new[] { data };
            foreach (var callback in Snapshot(_batchSubscribers))
                await callback(single);
        }

        /// <summary>
        /// Sends default(T) (null for reference types, zero for numbers) at once; it is never
        /// queued.
        /// </summary>
        public Task Notify() => Notify(default(T));

        public async Task NotifyBatch()
        {
            T[] pending;
            lock (_lock)
            {
                // Copying and clearing in one lock means a value queued during delivery waits for
                // the next NotifyBatch rather than being lost or sent twice.
                pending = _pending.ToArray();
                _pending.Clear();
            }
            // With nothing queued no callback runs, not even a batch callback with an empty list.
            if (pending.Length == 0) return;
            foreach (var callback in Snapshot(_subscribers))
                foreach (var data in pending)
                    await callback(data);
            foreach (var callback in Snapshot(_batchSubscribers))
                await callback(pending);
        }

        List<TCallback> Snapshot<TCallback>(Dictionary<string, TCallback> subscribers)
        {
            lock (_lock) return subscribers.Values.ToList();
        }
    }
}
