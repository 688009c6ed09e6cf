/*
 * User details returned by sign-up and built from userinfo claims.
 */
namespace LorneVex.Core.Mobile.Models
{
    public class UserModel
    {
        public long UserId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public bool IsConfirmed { get; set; }
    }
}
