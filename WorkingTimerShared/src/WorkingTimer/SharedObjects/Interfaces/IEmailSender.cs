/*
 * Contract for sending a file by email; its only member is marked obsolete.
 */
using System;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IEmailSender
    {
        [Obsolete]
        void SendEmailWithFile(string filePath);
    }
}
