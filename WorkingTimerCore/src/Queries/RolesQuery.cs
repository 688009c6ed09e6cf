/*
 * Query for roles; it carries no parameters.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Queries
{
    public class RolesQuery : IQuery
    {
    }
}
