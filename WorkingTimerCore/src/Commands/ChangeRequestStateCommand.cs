/*
 * Carries a request to move the work request identified by EntityId, within the company CompanyId,
 * to a new WorkRequestState along with a comment.
 */
using System;
using LorneVex.Core.Interfaces;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Commands
{
    public class ChangeRequestStateCommand : ICommand
    {
        public Guid CompanyId { get; set; }

        public Guid EntityId { get; set; }

        public WorkRequestState State { get; set; }
        
        public string Comment { get; set; }

    }
}
