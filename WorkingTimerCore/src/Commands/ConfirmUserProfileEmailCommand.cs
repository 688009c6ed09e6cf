/*
 * Has no properties, so sending it conveys only its type.
 */
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands
{
    public class ConfirmUserProfileEmailCommand : ICommand
    {
        public ConfirmUserProfileEmailCommand()
        {
        }
    }
}
