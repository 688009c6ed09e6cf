/*
 * Query for the requests that belong to one profile Guid.
 */
using LorneVex.Core.Interfaces;
using System;

namespace WorkingTimer.Core.Queries
{
    public class LoadMyRequestsQuery : IQuery
    {
        public Guid ProfileId { get; set; }
    }

}
