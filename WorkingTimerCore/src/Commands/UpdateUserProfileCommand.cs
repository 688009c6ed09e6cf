/*
 * Carries new first and last names and a contact email, and holds no profile id.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands
{
    public class UpdateUserProfileCommand : ICommand
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string ContactEmail { get; set; }
    }
}
