/*
 * Carries the data for confirming a company invitation: the invitation hash, the email, an
 * existing profile id, fields for creating a new profile, and a notification id.
 */
using System;
using LorneVex.Core.Interfaces;

namespace WorkingTimer.Core.Commands
{
    public class ConfirmCompanyInvitationCommand : ICommand
    {
        public string Hash { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// This id is a string, unlike the Guid ids the other commands carry.
        /// </summary>
        public string ProfileId { get; set; }

        public string NewProfileName { get; set; }

        public int NewProfileWorktime { get; set; }

        public string NewProfileCountry { get; set; }

        public string NewProfileCurrency { get; set; }

        public Guid AppNotificationEntityId { get; set; }
    }
}
