/*
 * Carries one timestamp value, in milliseconds, with no behaviour of its own.
 */
namespace WorkingTimer.SharedObjects.Models
{
    public class ServerTime
    {
        public long TimestampMs { get; set; }
    }
}
