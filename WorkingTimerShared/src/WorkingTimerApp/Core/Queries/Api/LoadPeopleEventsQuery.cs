/*
 * Query carrying an optional last timestamp and an integer app version.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimerApp.Core.Queries.Api
{
    public class LoadPeopleEventsQuery : IQuery
    {
        public long? LastTimeStamp { get; set; }
        public int AppVersion { get; set; }
    }
}
