/*
 * Pairs a start timestamp with a stop timestamp that may be null.
 */
namespace WorkingTimerApp.Core.Models
{
    public class InternalRecord
    {
        public long StartTimestamp { get; set; }
        public long? StopTimestamp { get; set; }
    }
}
