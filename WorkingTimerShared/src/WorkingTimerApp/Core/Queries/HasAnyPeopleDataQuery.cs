/*
 * Query with no parameters; its type alone identifies the request.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimerApp.Core.Queries
{
    public class HasAnyPeopleDataQuery : IQuery
    {
    }
}
