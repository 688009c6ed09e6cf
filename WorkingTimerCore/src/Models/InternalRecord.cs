/*
 * A start timestamp and an optional stop timestamp that is null when unset.
 */
namespace WorkingTimer.Core.Models
{
    public class InternalRecord
    {
        public long StartTimestamp { get; set; }
        public long? StopTimestamp { get; set; }
    }
}
