/*
 * Carries the company and the profile that is to leave it, both as Guids.
 */
using System;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands.Company
{
    public class LeaveCompanyCommand : ICommand
    {
        public Guid CompanyId { get; set; }

        public Guid ProfileId { get; set; }
    }
}
