/*
 * Query for people events, with an optional last timestamp and the app version.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Queries
{
    public class LoadPeopleEventsQuery : IQuery
    {
        public long? LastTimeStamp { get; set; }
        public int AppVersion { get; set; }
    }
}
