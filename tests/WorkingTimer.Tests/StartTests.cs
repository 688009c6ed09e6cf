/*
 * UI tests of the first start: the login screen, anonymous sign-in, email sign-up and sign-in, and
 * a counter stop that saves a record. They belong to the "server" collection, so the app talks to
 * the server that ServerFixture started. A session created with new opens on the login screen,
 * while AppSession.Anonymous gives a session whose main-screen controls can be tapped at once.
 */
using System;
using System.Linq;
using WorkingTimer.App;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using LorneVex.Core.Mobile.Interfaces;
using Xunit;

namespace WorkingTimer.Tests
{
    [Collection("server")]
    public class StartTests
    {
        readonly ServerFixture _server;

        public StartTests(ServerFixture server) => _server = server;

        [Fact]
        public void FirstStartSignsInAnonymouslyAndTheSetupShowsTheProfileOnTheMainScreen()
        {
            using var app = new AppSession();
            // A fresh session with no account opens on LoginActivity.
            Assert.IsType<LoginActivity>(app.Activity);

            app.Tap("lc_b_signin_anonym");
            app.FirstSetup("Office");

            // A new profile has no records, so worked hours read 0:00h.
            Assert.Equal("0:00h", app.Text("tvWorkedHours"));
        }

        [Fact]
        public void SignUpAndEmailSignInReachTheMainScreen()
        {
            var email = $"u{Guid.NewGuid():N}@example.com";
            using (var app = new AppSession())
            {
                app.SignUp(email);
                app.FirstSetup("Shop");
                Assert.Equal(email, app.Get<Identity>().Account.Email);
                // The next start finds the account's data on the server only once it is sent.
                Assert.True(app.Until(() => app.Wait(() => app.Get<WorkingTimer.SharedLogic.SyncManager>().UnsyncedEventCount()) == 0));
            }

            // A second session starts on the login screen again. Signing in by email must reach
            // MainActivity with the same account.
            using (var app = new AppSession())
            {
                app.Tap("lc_b_create_login_screen");
                app.Type("si_et_email", email);
                app.Type("si_et_password", "password1");
                app.Tap("si_b_submit");
                Assert.True(app.Until(() => app.Activity is MainActivity));
                Assert.Equal(email, app.Get<Identity>().Account.Email);
            }
        }

        [Fact]
        public void StoppingTheCounterSavesARecord()
        {
            using var app = AppSession.Anonymous();
            var start = DateTimeOffset.Now.AddMinutes(-30);
            // The counter's start is moved 30 minutes back, and the saved record's in-time is
            // expected to come from it.
            app.Get<IPreferenceStore>().SetValue("START_TIME", start.ToUnixTimeMilliseconds());

            app.Tap("bCountingOnOff");
            Assert.True(app.Until(() => !string.IsNullOrEmpty(app.Text("tvCounter"))));
            app.Tap("bCountingOnOff");

            var profile = app.Get<Identity>().SelectedProfile;
            // Uses the start's date, not today's, so a run just after midnight still finds the
            // record.
            Assert.True(app.Until(() => app.Wait(() => app.Get<WorkDayManager>().GetWorkDaysByDate(start.Day, start.Month, start.Year, profile.Id)).Any()));
            var record = app.Wait(() => app.Get<WorkDayManager>().GetWorkDaysByDate(start.Day, start.Month, start.Year, profile.Id)).Single();
            // The in-time is in minutes since midnight; a start at 9:15 gives 555.
            Assert.Equal(start.Hour * 60 + start.Minute, record.InTime);
        }
    }
}
