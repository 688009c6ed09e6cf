/*
 * Names by its Guid the notification to mark as read.
 */
using System;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands
{
    public class NotificationReadCommand : ICommand
    {
        public Guid EntityId { get; set; }
    }
}
