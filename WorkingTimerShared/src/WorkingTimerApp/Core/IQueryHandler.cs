/*
 * Declares an asynchronous handler that turns one query type into one reference-type result.
 */
namespace WorkingTimerApp.Core
{

    public interface IQueryHandler<TQuery, TResult> 
        where TQuery : LorneVex.Core.Interfaces.IQuery 
        where TResult : class 
    {

        System.Threading.Tasks.Task<TResult> HandleAsync(TQuery query);
    }
}
