/*
 * Carries one server timestamp in TimestampMs.
 */
namespace LorneVex.Core.Mobile.Models
{
    public class ServerTime
    {
        public long TimestampMs { get; set; }
    }
}
