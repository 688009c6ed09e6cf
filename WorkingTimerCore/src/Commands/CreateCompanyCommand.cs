/*
 * Carries a new company's identity, address, registration, contact and country fields, all as
 * strings except the Guid id.
 */
using System;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands
{
    public class CreateCompanyCommand : ICommand
    {
        /// <summary>
        /// The caller supplies the new company's id rather than the command generating one.
        /// </summary>
        public Guid EntityId { get; set; }

        public string Name { get; set; }

        public string Street { get; set; }

        public string Street2 { get; set; }

        public string City { get; set; }

        public string Zip { get; set; }

        public string IC { get; set; }

        public string VAT { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string Country { get; set; }

    }
}
