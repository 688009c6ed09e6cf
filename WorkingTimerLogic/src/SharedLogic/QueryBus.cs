/*
 * Routes queries either to a local handler resolved from the container or, for remote queries, to
 * the CQRS API gate, which returns the result as a task.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using LorneVex.Core.Interfaces;
using WorkingTimer.SharedLogic.API;
using WorkingTimerApp.Core.Interfaces;

namespace WorkingTimer.SharedLogic
{
    public class QueryBus : IQueryBus
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly CqrsApiGate _apiGate;

        public QueryBus(IServiceProvider serviceProvider, CqrsApiGate apiGate)
        {
            _serviceProvider = serviceProvider;
            _apiGate = apiGate;
        }

        public Task<T> QueryAsync<T, TQuery>(TQuery query) where T : class where TQuery : IQuery
        {
            // Resolution uses the provider this instance was built from, so scoped handlers come
            // from that provider's scope.
            var handler = _serviceProvider.GetService<WorkingTimerApp.Core.IQueryHandler<TQuery, T>>();
            // A query with no registered handler completes with null instead of throwing.
            if (handler == null)
                return Task.FromResult((T) null);
            return handler.HandleAsync(query);
        }

        public Task<T> QueryRemoteAsync<TQuery, T>(TQuery query = null) where TQuery : class, IQuery where T : class
        {
            // When no query is given, a default one is created through its parameterless
            // constructor. A TQuery without such a constructor throws here.
            return _apiGate.SendQuery<TQuery, T>(query ?? Activator.CreateInstance<TQuery>());
        }
    }
}
