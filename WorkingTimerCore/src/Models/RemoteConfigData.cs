/*
 * Holds a single long, LastEventToReadModelHandledDbId, as remote configuration data.
 */
namespace WorkingTimer.Core.Models
{
    public class RemoteConfigData
    {
        public long LastEventToReadModelHandledDbId { get; set; }
    }
}
