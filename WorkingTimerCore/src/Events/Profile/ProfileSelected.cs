/*
 * An internal class with no members or data.
 */
namespace WorkingTimer.Core.Events.Profile
{
    class ProfileSelected
    {
        public ProfileSelected()
        {
        }
    }
}
