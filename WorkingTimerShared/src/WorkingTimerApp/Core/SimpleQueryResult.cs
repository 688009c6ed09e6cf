/*
 * Generic wrapper that holds one result value of type T.
 */
namespace WorkingTimerApp.Core
{
    public class SimpleQueryResult<T>
    {
        public T Value { get; set; }
    }
}
