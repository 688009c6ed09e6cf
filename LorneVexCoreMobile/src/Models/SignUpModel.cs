/*
 * Sign-up form fields, sent as the JSON body of account/signup.
 */
namespace LorneVex.Core.Mobile.Models
{
    public class SignUpModel
    {
        public string Email { get; set; }

		public string Password { get; set; }

        public string FirstName { get; set; }

		public string LastName { get; set; }
    }
}
