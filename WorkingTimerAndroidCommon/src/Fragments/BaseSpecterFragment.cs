/*
 * A fragment base that resolves services from an injected provider and caches each result by
 * requested type. Later GetService calls for that type return the same instance, and a null result
 * is cached too.
 */
using System;
using System.Collections.Concurrent;
using AndroidX.Fragment.App;
using Microsoft.Extensions.DependencyInjection;

namespace WorkingTimer.AndroidCommon.Fragments
{
    public abstract class BaseSpecterFragment : Fragment
    {
        protected IServiceProvider ScopedProvider { get; }

        public BaseSpecterFragment(IServiceProvider provider)
        {
            ScopedProvider = provider;
        }

        public BaseSpecterFragment() { }

        private readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

        protected T GetService<T>()
        {
            var type = typeof(T);
            if (_services.TryGetValue(type, out var s))
            {
                return (T)s;
            }

            // Needs the provider constructor, because the parameterless one leaves ScopedProvider
            // null.
            var service = ScopedProvider.GetService<T>();
            _services.TryAdd(type, service);
            return service;
        }
    }
}
