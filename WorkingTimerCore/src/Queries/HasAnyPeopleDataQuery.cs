/*
 * Query with no parameters, asking whether any people data exists.
 */
namespace WorkingTimer.Core.Queries
{
    public class HasAnyPeopleDataQuery : LorneVex.Core.Interfaces.IQuery
    {

    }
}
