using System;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands
{
    /// <summary>
    /// Command to invite employees to a company.
    /// </summary>
    public class InviteEmployeesCommand : ICommand
    {
        public Guid CompanyId { get; set; }

        /// <summary>
        /// If this is null, InvitedEmails will be used
        /// </summary>
        public Guid? EmployeeId { get; set; }

        /// <summary>
        /// A list of addresses to invite.
        /// </summary>
        public string[] Emails { get; set; }
    }
}
