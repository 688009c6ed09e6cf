/*
 * Keeps the signed-in user's tokens, sign-in provider details and cached profile in an injected
 * preference store. Every getter reads its key from the store on each call, so only Account is
 * held in memory. SetUserInfoData copies a UserModel into Account and writes it back as JSON.
 * RestoreUserProfile or TryLoadIdentityAccountFromCache later turn that JSON back into Account.
 * The sign-in checks only test whether stored strings are blank, and the two clear methods each
 * remove a different subset of keys.
 */
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LorneVex.Core.Mobile.Auth
{
    public class SpecterIdentity
    {
        #region Public props

        /// <summary>
        /// Public names of external sign-in providers. This class does not check against them and
        /// stores whatever provider string SaveUserProviderData receives.
        /// </summary>
        public const string PROVIDER_TWITTER = "twitter";

        public const string PROVIDER_FACEBOOK = "facebook";

        public const string PROVIDER_GOOGLE = "google";

        #endregion

        #region Private constants

        private const string KEY_ACCESS_TOKEN = "accessToken";
        private const string KEY_REFRESH_TOKEN = "refreshToken";
        private const string KEY_LAST_EMAIL = "lastEmail";
        private const string KEY_PROVIDER = "provider";
        private const string KEY_PROVIDER_ACCESS_TOKEN = "providerAccessToken";
        private const string KEY_PROVIDER_TOKEN_SECRET = "providerTokenSecret";
        private const string KEY_SIGN_IN_ANONYM = "anonym";
        private const string KEY_IDENTITY_ACCOUNT = "identity_account";
        private const string KEY_ACCESS_TOKEN_EXP = "accessTokenExpiration";

        #endregion

        #region datafields

        public IdentityUser Account { get; set; }

        /// <summary>
        /// Falls back to 0 when no profile has been set or restored yet.
        /// </summary>
        public long UserId => Account?.UserId ?? 0;

        private readonly IPreferenceStore _prefStore;

        #endregion

        public SpecterIdentity(IPreferenceStore prefStore)
        {
            _prefStore = prefStore;
        }

        /// <summary>
        /// Creates Account on first use and then overwrites only these five fields. Any other
        /// fields from a restored profile are kept, and the whole object is serialized to the
        /// store.
        /// </summary>
        public void SetUserInfoData(UserModel userModel)
        {
            if (Account == null)
            {
                Account = new IdentityUser();
            }
            
            Account.UserId = userModel.UserId;
            Account.Email = userModel.Email;
            Account.FirstName = userModel.FirstName;
            Account.LastName = userModel.LastName;
            Account.IsConfirmed = userModel.IsConfirmed;

            _prefStore.SetValue(KEY_IDENTITY_ACCOUNT, JsonConvert.SerializeObject(Account));
        }

        /// <summary>
        /// Replaces Account from the cached JSON. Returns false when nothing is stored or parsing
        /// throws, and Account is left unchanged in both cases.
        /// </summary>
        public bool RestoreUserProfile()
        {
            var userJson = _prefStore.GetValue<string>(KEY_IDENTITY_ACCOUNT);
            if (!string.IsNullOrEmpty(userJson))
            {
                try
                {
                    this.Account = JsonConvert.DeserializeObject<IdentityUser>(userJson);
                    return true;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Unlike RestoreUserProfile, this only assigns Account when deserialization yields a
        /// non-null object. It also catches only JSON errors, so other exceptions propagate.
        /// </summary>
        public bool TryLoadIdentityAccountFromCache()
        {
            var userJson = _prefStore.GetValue<string>(KEY_IDENTITY_ACCOUNT);

            if (!string.IsNullOrEmpty(userJson))
            {
                try
                {
                    var cachedUser = JsonConvert.DeserializeObject<IdentityUser>(userJson);

                    if (cachedUser != null)
                    {
                        this.Account = cachedUser;
                        return true;
                    }
                }
                catch (JsonException)
                {
                    return false;
                }
            }
            return false;
        }

        public string GetLastEmail()
        {
            return _prefStore.GetValue<string>(KEY_LAST_EMAIL);
        }

        #region access tokens

        public virtual string GetUserAccessToken()
        {
            return _prefStore.GetValue<string>(KEY_ACCESS_TOKEN);
        }

        public string GetUserRefreshToken()
        {
            return _prefStore.GetValue<string>(KEY_REFRESH_TOKEN);
        }

        public string GetUserSignInProvider()
        {
            return _prefStore.GetValue<string>(KEY_PROVIDER);
        }

        public string GetUserSignInProviderAccessToken()
        {
            return _prefStore.GetValue<string>(KEY_PROVIDER_ACCESS_TOKEN);
        }

        public string GetExternalTokenSecret()
        {
            return _prefStore.GetValue<string>(KEY_PROVIDER_TOKEN_SECRET);
        }

        /// <summary>
        /// A stored value of 0, which is the long default, means no expiration is recorded and
        /// returns null.
        /// </summary>
        public DateTimeOffset? GetAccessTokenExpiration()
        {
            long exp = _prefStore.GetValue<long>(KEY_ACCESS_TOKEN_EXP);
            if (exp != 0)
            {                
                return DateTimeOffset.FromUnixTimeSeconds(exp);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Only a non-blank value matters, because IsSignInAnonymous never compares it to this
        /// text.
        /// </summary>
        public void SetSignInAnonym()
        {
            _prefStore.SetValues(new Dictionary<string, object>()
                {{KEY_SIGN_IN_ANONYM, "ANONYM"}});
        }

        /// <summary>
        /// A null access token clears both the access and refresh tokens, whatever the refresh
        /// token and email hold.
        /// </summary>
        public void SaveUserAuthData(AuthData data)
        {
            if (data.AccessToken == null)
            {
                _prefStore.ClearValues(KEY_ACCESS_TOKEN, KEY_REFRESH_TOKEN);
            }
            else
            {
                // AccessTokenExpiration is treated as a lifetime in seconds added to the current
                // Unix time. For example, saving at 1,700,000,000 with 3,600 stores 1,700,003,600.
                var values = new Dictionary<string, object>()
                {
                    {KEY_ACCESS_TOKEN, data.AccessToken},
                    {KEY_REFRESH_TOKEN, data.RefreshToken},
                    {KEY_ACCESS_TOKEN_EXP, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + data.AccessTokenExpiration },
                };

                // A blank email leaves the previously saved last email in place.
                if (!string.IsNullOrWhiteSpace(data.Email))
                {
                    values.Add(KEY_LAST_EMAIL, data.Email);
                }

                _prefStore.SetValues(values);
            }
        }

        /// <summary>
        /// Writes only the provider name and its token. The token secret key is not set here.
        /// </summary>
        public void SaveUserProviderData(string provider, string accessToken)
        {
            _prefStore.SetValues(new Dictionary<string, object>()
            {
                {KEY_PROVIDER, provider},
                {KEY_PROVIDER_ACCESS_TOKEN, accessToken},
            });
        }
        

        /// <summary>
        /// Checks if user is currently signed in with token, provided by any external provider
        /// </summary>
        public bool IsSignInAsExternal()
        {
            return !string.IsNullOrWhiteSpace(_prefStore.GetValue<string>(KEY_PROVIDER));
        }

        public bool IsSignInAnonymous()
        {
            return !string.IsNullOrWhiteSpace(_prefStore.GetValue<string>(KEY_SIGN_IN_ANONYM));
        }

        /// <summary>
        /// The refresh token is checked instead of the access token, so a stored refresh token
        /// alone counts as an identity.
        /// </summary>
        public bool HasSomeIdentity()
        {
            return IsSignInAnonymous() || IsSignInAsExternal() ||
                   !string.IsNullOrEmpty(_prefStore.GetValue<string>(KEY_REFRESH_TOKEN));
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. The last email and the cached account
        /// JSON are not cleared, so GetLastEmail and the restore methods still find them.
        /// </summary>
        public Task ClearUserData()
        {
            _prefStore.ClearValues(KEY_ACCESS_TOKEN, KEY_REFRESH_TOKEN, KEY_PROVIDER, KEY_PROVIDER_ACCESS_TOKEN,
                KEY_PROVIDER_TOKEN_SECRET, KEY_SIGN_IN_ANONYM);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the provider and anonymous markers but keeps the app's own access and refresh
        /// tokens.
        /// </summary>
        public void ClearUserProviderData()
        {
            _prefStore.ClearValues(KEY_PROVIDER, KEY_PROVIDER_ACCESS_TOKEN, KEY_PROVIDER_TOKEN_SECRET, KEY_SIGN_IN_ANONYM);
        }
    }
}
