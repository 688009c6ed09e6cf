namespace WorkingTimerApp.Core.Interfaces
{
    using LorneVex.Core.Interfaces;
    using System.Threading.Tasks;

    /// <summary>
    /// Bus that passes queries to their handlers
    /// </summary>
    public interface IQueryBus
    {
        /// <summary>
        /// Calls handler for query
        /// </summary>
        /// <typeparam name="T">Result type</typeparam>
        /// <param name="query">Query</param>
        /// <returns>Result</returns>
        Task<T> QueryAsync<T, TQuery>(TQuery query)
            where T : class
            where TQuery : IQuery;

        /// <summary>
        /// Type parameters come in the opposite order to QueryAsync (query first, then result), so
        /// callers must list them accordingly. The query may be omitted and then defaults to null.
        /// </summary>
        Task<T> QueryRemoteAsync<TQuery, T>(TQuery query = null)
            where TQuery : class, IQuery
            where T : class;
    }
}
