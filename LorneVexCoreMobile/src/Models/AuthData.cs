namespace LorneVex.Core.Mobile.Models
{
    /// <summary>
    /// A model for identity response.
    /// </summary>
    public class AuthData
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Holds the token lifetime exactly as the token response reports it in ExpiresIn.
        /// </summary>
        public long AccessTokenExpiration { get; set; }
    }
}
