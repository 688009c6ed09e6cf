/*
 * Holds one flag that selects local data only.
 */
namespace WorkingTimer.Core.Models
{
    public class HandleSettings
    {
        public bool UseLocalDataOnly { get; set; }
    }
}
