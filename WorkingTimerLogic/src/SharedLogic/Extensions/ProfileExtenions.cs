/*
 * Tells whether a profile belongs to a company: any CompanyId other than Guid.Empty counts.
 */
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.Extensions
{
    public static class ProfileExtenions
    {
        public static bool HasCompany(this Profile profile)
        {
            return profile.CompanyId != System.Guid.Empty;
        }
    }
}
