/*
 * Query for my companies; it carries no parameters.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Queries
{
    public class MyCompaniesQuery : IQuery
    {
    }
}
