/*
 * Keeps the signed-in user's state. Tokens, their absolute expiry, the last email, the anonymous
 * marker and the cached account live in IPreferenceStore, while Account and CurrentUserProfile are
 * held in memory. Sign-in saves tokens through SaveUserAuthData and user info through
 * SetUserInfoData, and sign-out removes them with ClearUserData. A stored null, or 0 for the
 * expiry, means the value is absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using System.Threading.Tasks;

namespace LorneVex.Core.Mobile.Implementations
{
    public class BaseIdentity<TProfile>
    {
        private const string KEY_ACCESS_TOKEN = "accessToken";

        private const string KEY_REFRESH_TOKEN = "refreshToken";

        private const string KEY_LAST_EMAIL = "lastEmail";

        private const string KEY_IDENTITY_ACCOUNT = "identity_account";

        private const string KEY_ACCESS_TOKEN_EXP = "accessTokenExpiration";

        private const string KEY_SIGN_IN_ANONYM = "anonym";

        private readonly IPreferenceStore _prefStore;

        public BaseIdentity(IPreferenceStore prefStore)
        {
            _prefStore = prefStore;
        }

        /// <summary>
        /// 0 when no account is loaded.
        /// </summary>
        public long GetUserId() => Account?.UserId ?? 0;

        public IdentityUser Account { get; private set; }

        public TProfile CurrentUserProfile { get; private set; }

        public void SetUserProfile(TProfile profile)
        {
            CurrentUserProfile = profile;
        }

        /// <summary>
        /// Copies the fields into the existing Account, creating one if needed, then persists the
        /// whole account as JSON so TryLoadIdentityAccountFromCache can rebuild it.
        /// </summary>
        public void SetUserInfoData(IdentityUser userModel)
        {
            if (Account == null)
            {
                Account = new IdentityUser();
            }
            Account.UserId = userModel.UserId;
            Account.Email = userModel.Email;
            Account.FirstName = userModel.FirstName;
            Account.LastName = userModel.LastName;
            Account.Roles = userModel.Roles;
            Account.IsConfirmed = userModel.IsConfirmed;
            _prefStore.SetValue(KEY_IDENTITY_ACCOUNT, JsonConvert.SerializeObject(Account));
        }

        /// <summary>
        /// Reads the JSON under the account key, the same key SetUserInfoData writes, and parses it
        /// as TProfile. A parse failure is swallowed and leaves the profile unchanged.
        /// </summary>
        public void RestoreUserProfile()
        {
            string savedUserProfile = _prefStore.GetValue<string>(KEY_IDENTITY_ACCOUNT, null);
            if (!String.IsNullOrEmpty(savedUserProfile))
            {
                try
                {
                    CurrentUserProfile = JsonConvert.DeserializeObject<TProfile>(savedUserProfile);
                }
                catch { }
            }
        }

        /// <summary>
        /// Restore user account object from cache.
        /// </summary>
        public bool TryLoadIdentityAccountFromCache()
        {
            // True only when the stored JSON parses to a non-null account. An empty value or a
            // JsonException leaves Account unchanged and returns false.
            string savedIdentityAccount = _prefStore.GetValue<string>(KEY_IDENTITY_ACCOUNT, null);
            if (!String.IsNullOrEmpty(savedIdentityAccount))
            {
                try
                {
                    var account = JsonConvert.DeserializeObject<IdentityUser>(savedIdentityAccount);
                    if (account != null)
                    {
                        Account = account;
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
            return _prefStore.GetValue<string>(KEY_LAST_EMAIL, null);
        }

        public string GetUserAccessToken()
        {
            return _prefStore.GetValue<string>(KEY_ACCESS_TOKEN, null);
        }

        public string GetUserRefreshToken()
        {
            return _prefStore.GetValue<string>(KEY_REFRESH_TOKEN, null);
        }

        public DateTimeOffset? GetAccessTokenExpiration()
        {
            // 0 is the default for a missing key, so it means no expiry is stored; a stored 1700,
            // for example, gives 1700 seconds after the Unix epoch.
            var unixSecconds = _prefStore.GetValue<long>(KEY_ACCESS_TOKEN_EXP, 0);
            if (unixSecconds != 0)
                return DateTimeOffset.FromUnixTimeSeconds(unixSecconds);
            return null;
        }

        public void SetSignInAnonym()
        {
            // Any non-blank value marks anonymous mode, because IsSignInAnonymous only checks that
            // the value is not blank.
            _prefStore.SetValues(new Dictionary<string, object>
            {
                { KEY_SIGN_IN_ANONYM, "ANONYM" }
            });
        }

        /// <summary>
        /// A null AccessToken removes both tokens and stores nothing else. Otherwise the relative
        /// lifetime becomes an absolute Unix time: saved at 1,000,000 with 3600, it gives
        /// 1,003,600, which GetAccessTokenExpiration reads back. The email is stored only when
        /// non-blank, so the previous last email otherwise remains.
        /// </summary>
        public void SaveUserAuthData(AuthData data)
        {
            if (data.AccessToken == null)
            {
                _prefStore.ClearValues(new[] { KEY_ACCESS_TOKEN, KEY_REFRESH_TOKEN, });
                return;
            }

            var values = new Dictionary<string, object>
            {
                { KEY_ACCESS_TOKEN, data.AccessToken },
                { KEY_REFRESH_TOKEN, data.RefreshToken },
                { KEY_ACCESS_TOKEN_EXP, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + data.AccessTokenExpiration }
            };

            if (!string.IsNullOrWhiteSpace(data.Email))
            {
                values.Add(KEY_LAST_EMAIL, data.Email);
            }

            _prefStore.SetValues(values);
        }

        public bool IsSignInAnonymous()
        {
            return !string.IsNullOrWhiteSpace(_prefStore.GetValue<string>(KEY_SIGN_IN_ANONYM, null));
        }

        /// <summary>
        /// True for anonymous mode or a stored refresh token; an access token alone does not count.
        /// </summary>
        public bool HasSomeIdentity()
        {
            return IsSignInAnonymous()
                || !string.IsNullOrEmpty(_prefStore.GetValue<string>(KEY_REFRESH_TOKEN, null));
        }

        /// <summary>
        /// Removes both tokens and the anonymous marker and resets the profile. The expiry, last
        /// email and cached account JSON stay in the store, and the method completes synchronously.
        /// </summary>
        public Task ClearUserData()
        {
            CurrentUserProfile = default(TProfile);
            _prefStore.ClearValues(new[]
            {
                KEY_ACCESS_TOKEN,
                KEY_REFRESH_TOKEN,
                KEY_SIGN_IN_ANONYM,
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes only the anonymous marker.
        /// </summary>
        public void ClearUserProviderData()
        {
            _prefStore.ClearValues(new[]
            {
                KEY_SIGN_IN_ANONYM,
            });
        }
    }
}
