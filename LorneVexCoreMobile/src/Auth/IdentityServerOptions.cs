/*
 * Holds the identity server base URL, the requested scopes, and two client credential pairs:
 * first-party password and external provider.
 */
namespace LorneVex.Core.Mobile.Auth
{
    public class IdentityServerOptions
    {
        public string Url { get; set; }

        public string Scopes { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string ExternalClientId { get; set; }

        public string ExternalClientSecret { get; set; }
    }
}
