using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Models;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Auth
{
    public class Identity
    {
        public const bool IS_IMPERSONATE = 
            #if impersonate
            true
            #else
            false
            #endif
            ;
        
        private static string _appPart = string.Empty;
        public const string PROVIDER_TWITTER = "twitter";
        public const string PROVIDER_FACEBOOK = "facebook";
        public const string PROVIDER_GOOGLE = "google";
        public const string PROVIDER_APPLE = "apple";
        
        public const int SUBSCRIPTION_FREE = 0;
        public const int SUBSCRIPTION_STANDARD = 1;
        public const int SUBSCRIPTION_ENTERPRISE = 2;

        public const string AUTH_SCHEME = "Bearer";
        
        public static string AppPart => _appPart;
        public List<Profile> Profiles { get; set; } = new List<Profile>();
        public IdentityAccount? Account { get; set; }
        public Profile? SelectedProfile => Profiles.FirstOrDefault(x => x.Id == _selectedProfileId);
        private long _selectedProfileId = -1;
        private readonly IPreferenceStore _prefStore;

        /// <summary>
        /// The events not yet on the server, as last loaded from the event store.
        /// </summary>
        public List<EventDbModel> UnsyncedEvents { get; } = new List<EventDbModel>();
        public bool IsUnsyncedEventsLoaded { get; private set; }

        public void AddUnsyncedEvents(IEnumerable<EventDbModel> events) => UnsyncedEvents.AddRange(events);

        public void SetUnsyncedEventsLoaded(bool loaded) => IsUnsyncedEventsLoaded = loaded;

        public Identity(IPreferenceStore prefStore)
        {
            _prefStore = prefStore;
        }

        public void SelectProfile(long id)
        {
            _selectedProfileId = id;
            foreach (var p in Profiles)
            {
                p.IsSelected = p.Id == id;
            }
        }

        public bool HasAnyProfiles =>
            Profiles?.Count > 0;

        public Profile? TryGetProfile(long id) =>
            Profiles.FirstOrDefault(x => x.Id == id);

        public long GetUserId()
            => Account?.UserId ?? 0;

        public void SetUserInfoData(UserModel userModel)
        {
            if (Account is null)
                Account = new IdentityAccount();
            
            Account.UserId = userModel.UserId;
            Account.Email = userModel.Email;
            Account.FirstName = userModel.FirstName;
            Account.LastName = userModel.LastName;
            Account.IsConfirmed = userModel.IsConfirmed;
            
            _prefStore.SetValue("identity_account", JsonConvert.SerializeObject(Account));
        }
        
        public bool RestoreUserProfile()
        {
            var profileStr = _prefStore.GetValue<string>("identity_account", null);
            if (!string.IsNullOrEmpty(profileStr))
            {
                try
                {
                    Account = JsonConvert.DeserializeObject<IdentityAccount>(profileStr);
                    return true;
                }
                catch
                {
                    // oook, who cares
                }
            }

            return false;
        }

        public bool TryLoadIdentityAccountFromCache()
        {
            var accountData = _prefStore.GetValue<string>("identity_account", null);
            if (!string.IsNullOrEmpty(accountData))
            {
                try
                {
                    var acc = JsonConvert.DeserializeObject<IdentityAccount>(accountData);
                    if (acc != null)
                    {
                        this.Account = acc;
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

        public void UpdateProfile(Profile profile)
        {
            if (Profiles == null || Profiles.Count == 0)
            {
                Profiles = new List<Profile> {profile};
                SelectProfile(profile.Id);
                return;
            }

            var existingProfile = Profiles.FirstOrDefault(x => x.Id == profile.Id);
            if (existingProfile != null)
            {
                var indexOf = Profiles.IndexOf(existingProfile);
                Profiles[indexOf] = profile;
            }
            else
            {
                Profiles.Add(profile);
            }

            if (SelectedProfile?.Id == profile.Id)
            {
                SelectProfile(profile.Id);
            }
        }

        public string? GetLastEmail()
        {
            return _prefStore.GetValue<string>("lastEmail", null);
        }
        
        public string? GetUserAccessToken()
        {
            return _prefStore.GetValue<string>("accessToken", null);
        }
        
        public string? GetUserRefreshToken()
        {
            return _prefStore.GetValue<string>("refreshToken", null);
        }
        
        public string? GetUserSignInProvider()
        {
            return _prefStore.GetValue<string>("provider", null);
        }
        
        public string? GetUserSignInProviderAccessToken()
        {
            return _prefStore.GetValue<string>("providerAccessToken", null);
        }
        
        public string? GetExternalTokenSecret()
        {
            return _prefStore.GetValue<string>("providerTokenSecret", null);
        }
        
        public DateTimeOffset? GetAccessTokenExpiration()
        {
            var exp = _prefStore.GetValue<long>("accessTokenExpiration", 0);
            if (exp != 0)
            {
                return DateTimeOffset.FromUnixTimeSeconds(exp);
            }

            return null;
        }

        public void SetSignInAnonym()
        {
            _prefStore.SetValues(new Dictionary<string, object>
            {
                {"anonym", "ANONYM"}
            });
        }
        
        public void SaveUserAuthData(AuthData data)
        {
            if(data?.AccessToken is null)
            {
                _prefStore.ClearValues(new []
                {
                    "accessToken", "refreshToken",
                });
            }
            else
            {
                var saveDict = new Dictionary<string, object>
                {
                    {"accessToken", data.AccessToken},
                    {"refreshToken", data.RefreshToken},
                    {"accessTokenExpiration", DateTimeOffset.UtcNow.AddSeconds((double) data.AccessTokenExpiration).ToUnixTimeSeconds()}
                };
                
                // if signin from email adress, email from response should be saved, so
                // when two factor authentification happens, account identifier will be known
                if (!string.IsNullOrWhiteSpace(data.Email))
                {
                    saveDict.Add("lastEmail", data.Email);
                }
                
                _prefStore.SetValues(saveDict);
            }
        }
        
        public void SaveUserProviderData(string provider, string accessToken)
        {
            _prefStore.SetValues(new Dictionary<string, object>
            {
                {"provider", provider},
                {"providerAccessToken", accessToken}
            });
        }

        public bool IsSignInAsExternal()
        {
            return !string.IsNullOrWhiteSpace(_prefStore.GetValue<string>("provider", null));
        }
        
        public bool IsSignInAnonymous()
        {
            return !string.IsNullOrWhiteSpace(_prefStore.GetValue<string>("anonym", null));
        }

        public bool HasSomeIdentity()
        {
            return IsSignInAnonymous() ||
                   IsSignInAsExternal() ||
                   !string.IsNullOrEmpty(_prefStore.GetValue<string>("refreshToken", null));
        }

        public Task ClearUserData()
        {
            _prefStore.ClearValues(new[]
            {
                "accessToken", "refreshToken", 
                "provider", "providerAccessToken", "providerTokenSecret",
                "anonym"
            });

            Profiles = new List<Profile>();
            _selectedProfileId = 0;

            return Task.CompletedTask;
        }

        public void ClearUserProviderData()
        {
            _prefStore.ClearValues(new []
            {
                "provider", "providerAccessToken", "providerTokenSecret",
                "anonym"
            });
        }

        public void SetSubscription(int sub)
        {
            if (Account is not null)
            {
                Account.Subscription = sub;
            }
        }

        public bool IsSubscriptionStandard()
        {
            return Account?.Subscription == SUBSCRIPTION_STANDARD;
        }
        
        public bool HasSubscription()
        {
            return Account?.Subscription > 0;
        }

        public static void SetAppPart(string appPart)
        {
            _appPart = appPart;
        }
    }
}
