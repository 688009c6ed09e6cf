/*
 * Names by its Guid the notification to delete.
 */
using System;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands
{
    public class NotificationDeleteCommand : ICommand
    {
        public Guid EntityId { get; set; }
    }
}
