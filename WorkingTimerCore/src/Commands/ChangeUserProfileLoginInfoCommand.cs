/*
 * Carries a new login email and password, and holds no profile id of its own.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands
{
    public class ChangeUserProfileLoginInfoCommand : ICommand
    {
        public string Email { get; set; }
        
        public string Password { get; set; }
    }
}
