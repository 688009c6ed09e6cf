/*
 * Account details kept for the signed-in user and cached as JSON; Roles starts as an empty array,
 * not null.
 */
namespace LorneVex.Core.Mobile.Models
{
    public class IdentityUser
    {
        public long UserId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public bool IsConfirmed { get; set; }

        public string[] Roles { get; set; } = new string[0];
    }
}
