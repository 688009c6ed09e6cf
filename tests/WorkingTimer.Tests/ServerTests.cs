/*
 * Tests of the identity and sync services against the collection's server, run through TestApp
 * instances with online set. Each test signs up a fresh random address, so accounts from different
 * tests do not collide. The sync test uses two TestApps on one account to carry a profile from one
 * to the other through published events.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorneVex.Core.Mobile.Models;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;
using Xunit;

namespace WorkingTimer.Tests
{
    [Collection("server")]
    public class ServerTests
    {
        readonly ServerFixture _server;

        public ServerTests(ServerFixture server) => _server = server;

        /// <summary>
        /// Expects an existing account: it signs in and loads user info, and a null from SignIn
        /// means success.
        /// </summary>
        static async Task<(TestApp app, IdentityService identity)> SignedIn(string email)
        {
            var app = new TestApp(online: true);
            var identity = app.Get<IdentityService>();
            Assert.Null(await identity.SignIn(email, "password1"));
            await identity.LoadUserInfo();
            return (app, identity);
        }

        /// <summary>
        /// The N format gives 32 hex digits without hyphens, making each address unique.
        /// </summary>
        static string NewEmail() => $"u{Guid.NewGuid():N}@example.com";

        [Fact]
        public async Task SignUpSignInUserInfoRefreshAndSignOut()
        {
            var email = NewEmail();
            using var app = new TestApp(online: true);
            var identity = app.Get<IdentityService>();
            var signUp = await identity.SignUp(new SignUpModel { Email = email, Password = "password1", FirstName = "Ann", LastName = "Lee" });
            Assert.True(signUp.IsOk);

            Assert.Null(await identity.SignIn(email, "password1"));
            var user = await identity.LoadUserInfo();
            Assert.Equal(email, user.Email);
            Assert.Equal("Ann", user.FirstName);
            // The id of the signed-in user must match the one returned by sign-up.
            Assert.Equal(signUp.Data.UserId, app.Get<Identity>().GetUserId());

            var oldToken = app.Get<Identity>().GetUserAccessToken();
            // With forceRefresh the token is renewed even if the current one is still valid, and
            // the new value must differ from the old one.
            Assert.True(await identity.TryRefreshToken(forceRefresh: true));
            Assert.NotEqual(oldToken, app.Get<Identity>().GetUserAccessToken());

            // SignOut reports success with an empty string.
            Assert.Equal(string.Empty, await identity.SignOut());
            Assert.False(identity.IsSignIn());
        }

        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            var email = NewEmail();
            using var app = new TestApp(online: true);
            var identity = app.Get<IdentityService>();
            await identity.SignUp(new SignUpModel { Email = email, Password = "password1", FirstName = "A", LastName = "B" });

            // A wrong password comes back as the error string "invalidGrant" instead of null.
            Assert.Equal("invalidGrant", await identity.SignIn(email, "password2"));
            Assert.False(identity.IsSignIn());
        }

        [Fact]
        public async Task EventsOfOneInstallReachASecondInstallOfTheSameAccount()
        {
            var email = NewEmail();
            // A separate app only creates the account and is disposed before the two signed-in
            // installs start.
            using (var setup = new TestApp(online: true))
                await setup.Get<IdentityService>().SignUp(new SignUpModel { Email = email, Password = "password1", FirstName = "A", LastName = "B" });
            var (first, _) = await SignedIn(email);
            var (second, _) = await SignedIn(email);
            using (first)
            using (second)
            {
                var profile = new Profile { Name = "Shop", Worktime = 480, ProfileGuid = Guid.NewGuid() };
                await first.Get<ProfileManager>().SetProfile(profile);
                var gate = first.Get<IEventApiGate>();
                // Publishes the events queued by SetProfile. Afterwards GetLastEvents returns
                // nothing, which shows that publishing clears the queue.
                Assert.True(await gate.PublishEvents(await gate.GetLastEvents()));
                Assert.Empty(await gate.GetLastEvents());

                // The second install pulls the cloud events and applies them, so it now holds the
                // profile the first install created.
                await second.Get<CloudManager>().TryLoadCloudEvents(false);

                Assert.Equal("Shop", (await second.Get<ProfileManager>().GetAll()).Single().Name);
            }
        }

        [Fact]
        public async Task ForgotPasswordPutsAMailInTheOutbox()
        {
            var email = NewEmail();
            using var app = new TestApp(online: true);
            var identity = app.Get<IdentityService>();
            await identity.SignUp(new SignUpModel { Email = email, Password = "password1", FirstName = "A", LastName = "B" });

            Assert.True((await identity.ForgotPassRequest(email)).IsOk);
            // The server writes outgoing mail as .txt files. The mail must name the address and
            // contain the reset path.
            Assert.Contains(_server.Outbox(), f => f.EndsWith(".txt") && File.ReadAllText(f).Contains(email) && File.ReadAllText(f).Contains("account/reset"));
        }
    }
}
