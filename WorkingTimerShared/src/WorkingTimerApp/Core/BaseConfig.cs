/*
 * Default settings for the app. Service addresses, the service bus connection and names, two
 * client id and secret pairs and the auth scopes are virtual get-only properties that a subclass
 * can override. Paths, limits and feature switches are constants instead. Constants are copied at
 * compile time into every assembly that reads them, so changing one means rebuilding those
 * callers.
 */
namespace WorkingTimerApp.Core
{
    public class BaseConfig
    {
        /// <summary>
        /// The only settable property; the others return their initializer unless a subclass
        /// overrides them.
        /// </summary>
        public virtual bool IsPeople { get; set; }
        public virtual string NewApiUrl { get; } = "https://wt-api.vendor.example/";
        public virtual string TermsUri { get; } = "https://www.vendor.example/wt_terms_of_use.html";
        public virtual string TermsOfUseUrl { get; } = "https://www.vendor.example/wt_privacy_policy.html";

        public virtual string ServiceBusUri { get; } = "Endpoint=sb://service-bus.vendor.example/;SharedAccessKeyName=workingtimer-android;SharedAccessKey=<shared-access-key>";
        public virtual string ServiceBusQeue { get; } = "workingtimer";
        public virtual string ServiceBusTopic { get; } = "workingtimer-app";
        public virtual string ServiceBusSub { get; } = "workingtimer-app-sub";

        public virtual string ClientKey { get; } = "<client-id>";
        public virtual string ClientSecret { get; } = "<client-secret>";

        public virtual string ClientKeyExt { get; } = "<client-id-ext>";
        public virtual string ClientSecretExt { get; } = "<client-secret-ext>";

        /// <summary>
        /// Space-separated scopes, the OAuth 2.0 scope format.
        /// </summary>
        public virtual string AuthScopes { get; } = "openid email profile offline_access working-timer-api";

        /// <summary>
        /// The identity hosts the gates call (sign-in, refresh, external sign-in), the realtime
        /// access host, and the host a connection check resolves; each ends with a slash but the
        /// last.
        /// </summary>
        public virtual string IdentityUrl { get; } = "https://identity.example/";
        public virtual string RefreshIdentityUrl { get; } = "https://identity2.lornevex.com/";
        public virtual string ExternalIdentityUrl { get; } = "https://identity2.auth-host.example/";
        public virtual string RealtimeApiUrl { get; } = "https://realtime.service-host.example/";
        public virtual string ConnectionCheckHost { get; } = "google.com";

        private const bool IS_DEBUG = false;
        /// <summary>
        /// Constant hosts beside the overridable IdentityUrl and RealtimeApiUrl; code that reads
        /// these constants ignores any subclass override.
        /// </summary>
        public const string IDENTITY_URI = "https://identity2.vendor.example/";
        public const string REALTIME_API_URI = "https://realtime.vendor.example/";

        public const int PASSWORD_MIN_LENGTH = 8;
        public const int PROFILE_NAME_LIMIT = 20;

        public const int ADS_PROTECTION_PERIOD = 3;
        public const int ADS_PROTECTION_PERIOD_NEXT = 5;

        public const bool IS_REALTIME_SYNC_ENABLED = true;

        public const string ACCOUNT_POSTFIX = "account/";

        /// <summary>
        /// Relative paths with no leading slash, which matches base addresses that end in a slash.
        /// </summary>
        public const string TOKEN_ENDPOINT = "connect/token";
        public const string TOKEN_REVOCATION = "connect/revocation";
        public const string USER_INFO_ENDPOINT = "connect/userinfo";

        /// <summary>
        /// Static readonly fixes the array reference, but its elements can still be reassigned.
        /// </summary>
        public static readonly string[] FB_READ_PERMISSIONS =
        {
            "email",
            "public_profile"
        };

        public const int PROJECTS_ACTIVE_FREE_LIMIT = 3;

        public const bool FEATURE_ENABLE_PEOPLE = false;
    }
}
