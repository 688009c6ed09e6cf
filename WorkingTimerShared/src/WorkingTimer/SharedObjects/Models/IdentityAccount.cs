/*
 * Account details with a display-name builder and a completeness check.
 */
using Quadatix.SharedComponents.Utils;

namespace WorkingTimer.SharedObjects.Models
{
    public class IdentityAccount
    {

        public long UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public long UpdatedAt { get; set; }
        public long AvatarImageId { get; set; }
        public int Subscription { get; set; }
        public bool IsConfirmed { get; set; }
        public string ContactEmail { get; set; }

        /// <summary>
        /// Joins the first and last names with one space, each passed through
        /// StringUtils.MakeFirstLetterUpperCase.
        /// </summary>
        public string GetName()
        {
            return StringUtils.MakeFirstLetterUpperCase(FirstName) + " " + StringUtils.MakeFirstLetterUpperCase(LastName);
        }

        public bool IsValid()
        {
            // Requires a positive UserId and non-blank email, first name and last name.
            // ContactEmail, subscription and confirmation are not checked.
            return UserId > 0 && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName);
        }
    }
}
