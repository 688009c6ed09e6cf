/*
 * Carries an employee's id, email, first and last name, and a confirmation flag.
 */
using System;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands
{
    public class EditEmployeeCommand : ICommand
    {
        public Guid EntityId { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool IsConfirmed { get; set; }
    }
}
