/*
 * Hands out one shared instance per observable type, resolved from the service provider on first
 * use, and subscribes callers to it under their subscriber type's name. Each subscription wraps
 * the callback with a per-subscriber counter that reports to analytics when notifications arrive
 * in long close-spaced runs. The provider also records which observables each subscriber type
 * joined, so all of them can be detached at once. RaisNotification reaches only observables that
 * some subscription has already provided.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using LorneVex.Core.Interfaces;
using LorneVex.Core.Mobile.Interfaces;

namespace WorkingTimer.SharedLogic.Providers
{
    public class ObservableProvider
    {
        /// <summary>
        /// Maximum gap between two notifications to the same subscriber type for them to count as
        /// one run; a longer gap restarts that subscriber's count at 1.
        /// </summary>
        static readonly TimeSpan INFINITE_CYCLE_TRASHOLD = TimeSpan.FromSeconds(10);
        #region Fields

        private readonly IServiceProvider services;
        private readonly IAnalytics _analytics;

        /// <summary>
        /// One instance per observable type, stored here on first successful resolution and reused
        /// afterwards.
        /// </summary>
        private readonly ConcurrentDictionary<Type, object> _observables = new ConcurrentDictionary<Type, object>();
        /// <summary>
        /// For each subscriber type, the observables it has subscribed to, so
        /// UnsubscribeObservables can detach it from all of them.
        /// </summary>
        private readonly ConcurrentDictionary<Type, HashSet<object>> _observablesBySubscriber = new ConcurrentDictionary<Type, HashSet<object>>();
        /// <summary>
        /// Per subscriber type, the length of the current run of notifications and the time of the
        /// last one; the entry is shared by every observable that subscriber listens to.
        /// </summary>
        public readonly ConcurrentDictionary<Type, (int count, DateTime last)> InfiniteCycleCounter = new ConcurrentDictionary<Type, (int count, DateTime last)>();

        #endregion

        public ObservableProvider(IServiceProvider services)
        {
            this.services = services;
            this._analytics = services.GetService<IAnalytics>();
        }

        public void SubscribeOnObservable<TSubscriber, TObs, TParam>(Func<TParam, Task> callback)
            where TSubscriber : class
            where TObs : IAsyncObservable<TParam>
        {
            var obs = Provide<TSubscriber, TObs, TParam>();
            if (obs == null) return;
            var tp = typeof(TSubscriber);
            // The subscriber type's Name is the subscription key, the same string
            // UnsubscribeObservables later passes to Unsubscribe.
            obs.Subscribe(tp.Name, (ob) =>
            {
                //collect the number of occurrences
                var current = DateTime.Now;
                if (InfiniteCycleCounter.ContainsKey(tp))
                {
                    var isRefreshCount = (current - InfiniteCycleCounter[tp].last) > INFINITE_CYCLE_TRASHOLD;
                    InfiniteCycleCounter[tp] = (isRefreshCount ? 1 : InfiniteCycleCounter[tp].count + 1, current);
                }
                else
                {
                    InfiniteCycleCounter[tp] = (1, current);
                }
                // Reports on the 29th, 59th, 89th call of a run, e.g. 29 notifications each less
                // than 10 seconds after the previous; the callback still runs every time.
                if (InfiniteCycleCounter[tp].count % 30 == 29)
                {
                    _analytics.TrackException(new InvalidOperationException($"Infinite cycle detected for {typeof(TObs).Name}: {tp.Name}!"));
                }

                return callback(ob);
            });
        }

        public void UnsubscribeObservables<TSub>()
        {
            UnsubscribeObservables(typeof(TSub));
        }

        public void UnsubscribeObservables(Type subscriber)
        {
            if (!_observablesBySubscriber.ContainsKey(subscriber))
                return;
            foreach (var observable in _observablesBySubscriber[subscriber])
            {
                // Unsubscribe is looked up by reflection because the set holds observables as
                // object, without their TParam.
                observable.GetType().GetMethod("Unsubscribe").Invoke(observable, new object[] { subscriber.Name });
            }
        }

        public Task RaisNotification<TObs, TParam>(TParam value)
            where TObs : IAsyncObservable<TParam>
        {
            if (_observables.TryGetValue(typeof(TObs), out var observable))
            {
                return ((TObs)observable).Notify(value);
            }
            return Task.CompletedTask;
        }

        #region Helper methods

        private TObs Provide<TSubscriber, TObs, TParam>()
            where TSubscriber : class
            where TObs : IAsyncObservable<TParam>
        {
            if (_observables.TryGetValue(typeof(TObs), out var observable))
            {
                CheckObservableSubscriber(typeof(TSubscriber), observable);
                return (TObs)observable;
            }

            // When the service provider has no TObs, nothing is cached or recorded and null comes
            // back, so SubscribeOnObservable returns without subscribing.
            observable = services.GetService<TObs>();
            if (observable != null)
            {
                CheckObservableSubscriber(typeof(TSubscriber), observable);
                _observables[typeof(TObs)] = observable;
            }
            return (TObs)observable;
        }

        private void CheckObservableSubscriber(Type subscriber, object obs)
        {
            if (_observablesBySubscriber.ContainsKey(subscriber))
            {
                if (!_observablesBySubscriber[subscriber].Contains(obs))
                {
                    _observablesBySubscriber[subscriber].Add(obs);
                }
            }
            else
            {
                _observablesBySubscriber[subscriber] = new HashSet<object>() { obs };
            }
        }

        #endregion
    }
}
