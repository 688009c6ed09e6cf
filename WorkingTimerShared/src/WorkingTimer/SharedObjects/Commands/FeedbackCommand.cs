/*
 * Command carrying a sender email, feedback text and WtMetadata; as an ICommand it fits IBus.Send.
 */
using LorneVex.Core.Interfaces;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Commands
{
    public class FeedbackCommand : ICommand
    {
        public string Email { get; set; }
        public string Content { get; set; }

        public WtMetadata Metadata { get; set; }
    }
}
