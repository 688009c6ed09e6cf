/*
 * Query for positions; it carries no parameters.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Queries
{
    public class PositionsQuery : IQuery
    {
    }
}
