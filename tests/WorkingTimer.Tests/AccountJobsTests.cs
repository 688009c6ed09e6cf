using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.App;
using WorkingTimer.App;
using WorkingTimer.App.Services;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using Xunit;
using Resource = WorkingTimer.App.Resource;

namespace WorkingTimer.Tests
{
    /// <summary>The shop, ads, company, notifications, account, login, session and feedback jobs.</summary>
    [Collection("server")]
    public class AccountJobsTests
    {
        /// <summary>
        /// Shared by every test in the "server" collection; xUnit runs tests of one collection one
        /// at a time, so these tests never hit the server concurrently.
        /// </summary>
        readonly ServerFixture _server;

        public AccountJobsTests(ServerFixture server) => _server = server;

        /// <summary>
        /// The "N" GUID format makes each address unique, so accounts created by different tests on
        /// the one server never collide.
        /// </summary>
        static string NewEmail() => $"u{Guid.NewGuid():N}@example.com";

        /// <summary>Taps the left menu's row with that text (a row's text leaves the tap to its row).</summary>
        static void TapMenu(AppSession app, int text)
        {
            // Walks the visible "textMenu" rows 1, 2, 3… until one shows the label. If the label
            // is the third row, nth stops at 3. If no row matches, nth ends one past the last row
            // and the Tap below fails its visibility assertion.
            app.Tap("ibMenuLeft");
            var label = app.Activity.GetString(text);
            var nth = 1;
            while ((app.Find("textMenu", nth) as Android.Widget.TextView)?.Text is string shown && shown != label) nth++;
            app.Tap("textMenu", nth);
        }

        /// <summary>
        /// Skipping the first `before` toasts ignores any shown earlier, so a repeated message only
        /// counts if it appeared after the action; with before = 4, only the fifth toast onward is
        /// checked.
        /// </summary>
        static bool Toasted(AppSession app, int before, int text)
            => StandInHost.Toasts.Skip(before).Contains(app.Activity.GetString(text));

        /// <summary>
        /// For texts that are not app resources, such as a message the server returns and the app
        /// shows verbatim.
        /// </summary>
        static bool Toasted(int before, string text) => StandInHost.Toasts.Skip(before).Contains(text);

        /// <summary>
        /// Blocks on .Result; a non-success status fails the test with the path as the message, and
        /// the response body is returned as text.
        /// </summary>
        string Post(string path, string json)
        {
            using var http = new HttpClient();
            var response = http.PostAsync(_server.Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            Assert.True(response.IsSuccessStatusCode, path);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>An event of the signed-in account put on the server, as another party's system does.</summary>
        void PostEvent(AppSession app, string type, string entityType, Guid entityId, Guid profileGuid, string data)
        {
            // The event carries the signed-in account's id, so it lands in that account's stream.
            var account = app.Get<Identity>().GetUserId();
            var id = Guid.NewGuid();
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // DataJson is a JSON string. The caller's `data` (properties without braces) is
            // spliced in unescaped ahead of the envelope fields, so it must already be valid JSON
            // members.
            var dataJson = $"{{{data},\"ProfileGuid\":\"{profileGuid}\",\"EventType\":\"{type}\",\"EventId\":\"{id}\",\"EntityId\":\"{entityId}\",\"EntityType\":\"{entityType}\",\"AccountId\":{account},\"Timestamp\":{now}}}";
            // The body is an array of one event, the shape the events endpoint accepts.
            var body = new System.Text.Json.Nodes.JsonArray(new System.Text.Json.Nodes.JsonObject
            {
                ["EventType"] = type, ["ProfileGuid"] = profileGuid, ["AccountId"] = account, ["EventId"] = id,
                ["EntityId"] = entityId, ["EntityType"] = entityType, ["Timestamp"] = now, ["DataJson"] = dataJson,
            });
            using var http = new HttpClient();
            // Authorizes with the app's current access token, so the server accepts the event as
            // the account's own.
            http.DefaultRequestHeaders.Add("Authorization", "Bearer " + app.Get<Identity>().GetUserAccessToken());
            Assert.True(http.PostAsync(_server.Url + "api/events", new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
        }

        [Fact]
        public void TheShopShowsPricesAndACardTapLeavesTheUserUnpaid()
        {
            using var app = AppSession.Anonymous();

            TapMenu(app, Resource.String.prices);
            // Prices load asynchronously, so it waits until both the 1-month and 6-month labels
            // are filled.
            Assert.True(app.Until(() => !string.IsNullOrEmpty(app.Text("tv_ads_price_1m")) && !string.IsNullOrEmpty(app.Text("tv_ads_price_6m"))));
            Assert.NotEqual(app.Text("tv_ads_price_1m"), app.Text("tv_ads_price_3m"));

            app.Tap("cv_ads_3m");
            // A condition that is never true makes Until a fixed 1-second pause, letting the app
            // handle the tap before the checks.
            app.Until(() => false, 1000);

            // The unchanged shop text, the missing removed-till label and the empty stored product
            // id together show that no purchase was recorded.
            Assert.Equal(app.Activity.GetString(Resource.String.tv_shop_ads_text), app.Text("tv_ads_text"));
            Assert.Null(app.Find("tv_ads_removed_till"));
            Assert.False(app.Get<Identity>().HasSubscription());
            Assert.Equal("", app.Get<IPreferenceStore>().GetValue("subscription-product-id", ""));
        }

        [Fact]
        public void AnUnpaidUserKeepsTheBannerPlaceAndGetsNoInterstitialAfterASecondaryScreen()
        {
            using var app = AppSession.Anonymous();
            // The first start may show a page with a close button; it covers the main screen, so
            // it is dismissed when present.
            if (app.Find("btnClose") != null) app.Tap("btnClose");
            Assert.NotNull(app.Find("rlAds"));

            TapMenu(app, Resource.String.general_settings);
            // The home navigation item disappearing shows the settings screen replaced the main
            // one.
            Assert.True(app.Until(() => app.Find("menuNavigationHome") == null));
            app.Tap("ibBack");

            Assert.True(app.Until(() => app.Find("menuNavigationHome") != null));
            // No open dialog means no interstitial was shown on return. The banner container is
            // still laid out but has no children, and no full-screen ad is loaded.
            Assert.Empty(StandInHost.OpenDialogs);
            Assert.Equal(0, ((Android.Views.ViewGroup)app.Find("rlAds")).ChildCount);
            Assert.False(app.Get<AdsLoader>().IsFullAdReady());
            Assert.False(app.Get<Identity>().HasSubscription());
        }

        [Fact]
        public void TheCompanyScreenShowsTheRequestsFromTheServerAndLeavingTakesTheProfileOut()
        {
            // A signed-up account is needed because the posted events belong to an account.
            using var app = new AppSession();
            app.SignUp(NewEmail());
            app.FirstSetup("Office");
            // Waits until every local event reached the server, so the profile exists there before
            // events refer to it.
            Assert.True(app.Until(() => app.Wait(() => app.Get<ISyncManager>().UnsyncedEventCount()) == 0, 60000));

            app.Tap("ibMenuLeft");
            app.Tap("v_open_settings");
            // The no-company label is shown and the leave button is absent before any company
            // exists.
            Assert.True(app.Until(() => app.Find("tvNoCompany") != null));
            Assert.Null(app.Find("btnLeaveCompany"));
            app.Tap("ibBack");

            // The company's side (elsewhere) puts the profile into a company and sends a request: two
            // events of the account on the server, which the app's sync loop brings in.
            var profile = app.Get<Identity>().SelectedProfile;
            var company = Guid.NewGuid();
            // The profile itself is the entity here, so its GUID is passed both as the entity id
            // and as the profile GUID.
            PostEvent(app, "ProfileCompanyModified", "profile", profile.ProfileGuid, profile.ProfileGuid, $"\"CompanyId\":\"{company}\",\"CompanyName\":\"Acme\"");
            PostEvent(app, "WorkRequestCreated", "WorkRequest", Guid.NewGuid(), profile.ProfileGuid, $"\"CompanyId\":\"{company}\",\"SenderName\":\"Boss\",\"ReceiverName\":\"Ann Lee\"");
            Assert.True(app.Until(() => app.Wait(() => app.Get<IProfileStore>().GetProfile(profile.ProfileGuid))?.CompanyName == "Acme", 60000));
            // The next start loads the profiles again (a synced profile change waits for it).
            app.Wait(async () => { await ((MainActivity)app.Activity).LoadProfiles(); return 0; });
            // Fixed pause so the reloaded profiles reach the screens before the menu is opened.
            app.Until(() => false, 1000);

            app.Tap("ibMenuLeft");
            app.Tap("v_open_settings");
            // The request from the company side shows as pending, with the company and sender
            // names from the events.
            Assert.True(app.Until(() => app.Text("tvState") == app.Activity.GetString(Resource.String.Pending)));
            Assert.Equal("Acme", app.Text("tvCompanyName"));
            Assert.Equal("Boss", app.Text("tvSender"));

            // Leaving is sent to the server and synced back; the stored profile's CompanyId
            // becoming Guid.Empty marks it done.
            app.Tap("btnLeaveCompany");
            Assert.True(app.Until(() => app.Wait(() => app.Get<IProfileStore>().GetProfile(profile.ProfileGuid))?.CompanyId == Guid.Empty, 60000));
            app.Wait(async () => { await ((MainActivity)app.Activity).LoadProfiles(); return 0; });
            app.Until(() => false, 1000);
            app.Tap("ibMenuLeft");
            app.Tap("v_open_settings");
            Assert.True(app.Until(() => app.Find("tvNoCompany") != null));
        }

        [Fact]
        public void NotificationsFromTheServerCanBeDeletedAndAnInvitationPutsANewProfileInTheCompany()
        {
            var email = NewEmail();
            using var app = new AppSession();
            app.SignUp(email);
            app.FirstSetup("Office");
            // The stub endpoint adds a notification for the account with that e-mail. The first
            // carries invitation parameters (company id and name); the second is a plain message.
            // Doubled braces are literal braces in the interpolated string.
            Post("stub/notifications", $"{{\"Email\":\"{email}\",\"Title\":\"Invitation\",\"Message\":\"Acme invites you\",\"SourceEventType\":\"CompanyEmployeeInvited\",\"Parameters\":{{\"CompanyId\":\"{Guid.NewGuid()}\",\"CompanyName\":\"Acme\"}}}}");
            Post("stub/notifications", $"{{\"Email\":\"{email}\",\"Title\":\"Hello\",\"Message\":\"Welcome aboard\"}}");

            app.Tap("ibNotifications");
            // Both rows are listed once the second title appears; the invitation is the first row.
            Assert.True(app.Until(() => app.Find("notifyTitle", 2) != null));
            Assert.Equal("Acme invites you", app.Text("notifyContent"));
            Assert.Equal("Hello", ((Android.Widget.TextView)app.Find("notifyTitle", 2)).Text);

            // Deleting the second row leaves one row, the invitation.
            app.Tap("btnDelete", 2);
            Assert.True(app.Until(() => app.Find("notifyTitle", 2) == null));
            Assert.Equal("Invitation", app.Text("notifyTitle"));

            app.Tap("btnArrow");
            var toasts = StandInHost.Toasts.Count;
            // Adding with an empty profile name is rejected with a toast. After a name is typed
            // the same button succeeds, and both toasts are checked against one baseline.
            app.Tap("ProfilePickProfileForCompanyButtonAdd");
            Assert.True(app.Until(() => Toasted(app, toasts, Resource.String.ex_02025)));
            app.Type("createProfileName", "Acme shifts");
            app.Tap("ProfilePickProfileForCompanyButtonAdd");
            Assert.True(app.Until(() => Toasted(app, toasts, Resource.String.copro_02002)));

            // The next sync brings the new profile in the company; the next start lists it.
            Assert.True(app.Until(() => app.Wait(() => app.Get<IProfileStore>().GetAllProfiles()).Any(p => p.Name == "Acme shifts" && p.CompanyName == "Acme"), 60000));
            app.Wait(async () => { await ((MainActivity)app.Activity).LoadProfiles(); return 0; });
            app.Tap("ibProfiles");
            // Profile menu rows are matched by their text rather than an id, so the matching view
            // is tapped through StandInHost directly.
            StandInHost.Tap(Enumerable.Range(0, ((Android.Views.ViewGroup)app.Find("llProfileMenu")).ChildCount)
                .Select(i => ((Android.Views.ViewGroup)app.Find("llProfileMenu")).GetChildAt(i)).First(v => ((Android.Widget.Button)v).Text == "Acme shifts"));
            Assert.True(app.Until(() => app.Text("bProfile") == "Acme shifts"));
            app.Tap("ibMenuLeft");
            app.Tap("v_open_settings");
            Assert.True(app.Until(() => app.Text("tvCompanyName") == "Acme"));
        }

        [Fact]
        public void AccountDetailsSaveTheNamesAndCheckThePasswords()
        {
            using var app = new AppSession();
            app.SignUp(NewEmail());
            app.FirstSetup("Office");
            app.Tap("ibMenuLeft");
            app.Tap("v_acc_info");
            // The form is filled from the account, starting with the first name given at sign-up.
            Assert.True(app.Until(() => app.Text("et_first_name") == "Ann"));
            Assert.NotNull(app.Find("iv_avatar"));

            var toasts = StandInHost.Toasts.Count;
            // A first name of only a space counts as missing input.
            app.Type("et_first_name", " ");
            app.Tap("b_save_user_info");
            Assert.True(app.Until(() => Toasted(app, toasts, Resource.String.settings_missing_input_err)));
            app.Type("et_first_name", "Anna");
            app.Tap("b_save_user_info");
            // The saved name reaches the app's account record; the success toast is checked
            // afterwards against the same baseline.
            Assert.True(app.Until(() => app.Get<Identity>().Account.FirstName == "Anna"));
            Assert.True(Toasted(app, toasts, Resource.String.settings_save_success));
            // A new contact e-mail alone is sent too.
            toasts = StandInHost.Toasts.Count;
            app.Type("et_contact_email", "ann@work.example");
            app.Tap("b_save_user_info");
            Assert.True(app.Until(() => Toasted(app, toasts, Resource.String.settings_save_success)));

            app.Type("et_password", "password2");
            app.Type("et_password_re", "password3");
            app.Tap("b_save_sign_in");
            // Differing password fields are refused before anything is sent.
            Assert.True(app.Until(() => Toasted(app, toasts, Resource.String.settings_pass_no_match)));
        }

        [Fact]
        public void ForgotPasswordShowsTheServersAnswerAndASecondInstallLoadsTheCloudData()
        {
            var email = NewEmail();
            // First install: sign up, set up, and wait for a full sync. Disposing it finishes the
            // activities and deletes its data folder.
            using (var app = new AppSession())
            {
                app.SignUp(email);
                app.FirstSetup("Depot");
                Assert.True(app.Until(() => app.Wait(() => app.Get<ISyncManager>().UnsyncedEventCount()) == 0, 60000));
            }

            // A new session has a new data folder, so it starts as a fresh install.
            using (var app = new AppSession())
            {
                app.Tap("lc_b_create_login_screen");
                app.Tap("si_b_forgot_password");
                var toasts = StandInHost.Toasts.Count;
                app.Tap("ff_b_submit");
                // Checked without Until: an empty address is rejected at once, during the tap's
                // idle run.
                Assert.True(Toasted(app, toasts, Resource.String.email_is_not_valid));
                app.Type("ff_et_email", "nobody@example.com");
                app.Tap("ff_b_submit");
                // For an unknown address the server's own message is shown, so it is matched as
                // plain text.
                Assert.True(app.Until(() => Toasted(toasts, "No account is registered with this e-mail address.")));
                app.Type("ff_et_email", email);
                app.Tap("ff_b_submit");
                Assert.True(app.Until(() => Toasted(app, toasts, Resource.String.forgotPassSend)));
                // The server writes mails as files in its outbox; one of them must name the
                // account's address.
                Assert.Contains(_server.Outbox(), f => File.ReadAllText(f).Contains(email));

                app.Type("si_et_email", email);
                app.Type("si_et_password", "password1");
                app.Tap("si_b_submit");
                // Signing in on the new install loads the profile created by the first one.
                Assert.True(app.Until(() => app.Activity is MainActivity && app.Text("bProfile") == "Depot"));
            }
        }

        [Fact]
        public void TheSyncLoopKeepsTheRecordsForASecondInstallAndARevokedSessionSignsOut()
        {
            var email = NewEmail();
            using (var app = new AppSession())
            {
                app.SignUp(email);
                app.FirstSetup("Office");
                Assert.True(app.Until(() => app.Wait(() => app.Get<ISyncManager>().UnsyncedEventCount()) == 0, 60000));
                // A completed pass leaves a last-sync time.
                Assert.NotNull(app.Get<ISyncManager>().GetLastSync());

                // A day saved in the day editor stays through the sync pass that pushes it.
                app.Tap("btnClose");
                app.Tap("menuNavigationRecords");
                app.Tap("fabActions");
                app.Tap("vMainActionRecord");
                // Each time button opens a picker set to hour and minute and confirmed, giving a
                // day from 8:00 to 16:00, eight hours, which the second install shows as "8:00h".
                foreach (var (id, hour) in new[] { ("bIn", "8"), ("bOut", "16") })
                {
                    app.Tap(id);
                    app.Type("hour", hour);
                    app.Type("minute", "0");
                    app.Tap("button1");
                }
                app.Tap("bSave");
                Assert.True(app.Until(() => app.Wait(() => app.Get<ISyncManager>().UnsyncedEventCount()) == 0, 60000));
                var profile = app.Get<Identity>().SelectedProfile;
                var today = DateTime.Today;
                // Exactly one work day is stored for today in the selected profile.
                Assert.Single(app.Wait(() => app.Get<WorkingTimer.SharedLogic.Logic.WorkDayManager>().GetWorkDaysByDate(today.Day, today.Month, today.Year, profile.Id)));

                // So does a project deleted before the pass.
                var projects = app.Get<IProjectStore>();
                // Store calls run off the main thread. Single asserts exactly one project exists
                // before its EntityId is deleted.
                System.Threading.Tasks.Task.Run(() => projects.SetProject(new WorkingTimer.Core.Models.Project { Name = "Site" })).Wait();
                System.Threading.Tasks.Task.Run(() => projects.Delete(app.Wait(() => projects.GetProjects()).Single().EntityId)).Wait();
                Assert.True(app.Until(() => app.Wait(() => app.Get<ISyncManager>().UnsyncedEventCount()) == 0, 60000));
                Assert.Empty(app.Wait(() => projects.GetProjects()));

                // Later the session ends on the server (signed out elsewhere) and the access token has
                // expired: the next start's refresh fails and the app signs out.
                using (var http = new HttpClient())
                    Assert.True(http.PostAsync(_server.Url + "connect/revocation", new FormUrlEncodedContent(new[]
                    {
                        new System.Collections.Generic.KeyValuePair<string, string>("token", app.Get<Identity>().GetUserRefreshToken()),
                    })).Result.IsSuccessStatusCode);
                // Puts the stored access-token expiry one minute in the past (Unix seconds), so
                // the next start must refresh.
                app.Get<IPreferenceStore>().SetValue("accessTokenExpiration", DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds());
                // Finishes every activity to end the app before restarting it.
                while (StandInHost.CurrentActivity is Activity activity)
                {
                    activity.Finish();
                    app.Idle();
                }
                // Restarting on the same data folder keeps the stored tokens and data.
                StandInHost.DataFolder = app.Folder;
                StandInHost.Start(typeof(WorkingTimer.App.App));

                // The failed refresh lands on the login screen and clears every identity.
                Assert.True(app.Until(() => app.Activity is LoginActivity && app.Find("lc_b_signin_anonym") != null));
                Assert.False(app.Get<Identity>().HasSomeIdentity());
            }

            // A second install signed in to the account shows the day.
            using (var app = new AppSession())
            {
                app.Tap("lc_b_create_login_screen");
                app.Type("si_et_email", email);
                app.Type("si_et_password", "password1");
                app.Tap("si_b_submit");
                // The longer timeout allows the synced day to load into the second install.
                Assert.True(app.Until(() => app.Activity is MainActivity && app.Text("tvWorkedHours") == "8:00h", 60000));
            }
        }

        [Fact]
        public void FeedbackIsSentOrReportedAsFailedWhenTheServerIsDown()
        {
            using (var app = new AppSession())
            {
                // Anonymous sign-in suffices; feedback needs no account.
                app.Tap("lc_b_signin_anonym");
                app.FirstSetup("Office");
                // The first start ends on its "What is new" page, which is closed first.
                if (app.Until(() => app.Find("btnClose") != null, 5000)) app.Tap("btnClose");
                TapMenu(app, Resource.String.feedback);
                var toasts = StandInHost.Toasts.Count;
                // An address without a domain is rejected before anything is sent.
                app.Type("fragment_feedback_et_email", "carl@");
                app.Type("fragment_feedback_et_message", "Please add a dark theme.");
                app.Tap("fragment_feedback_lb_save");
                Assert.True(app.Until(() => Toasted(app, toasts, Resource.String.email_is_not_valid)));
                app.Type("fragment_feedback_et_email", "carl@example.com");
                app.Tap("fragment_feedback_lb_save");
                Assert.True(app.Until(() => Toasted(app, toasts, Resource.String.thanks_email)));
                // Sent feedback arrives as a mail in the server's outbox.
                Assert.Contains(_server.Outbox(), f => File.ReadAllText(f).Contains("Please add a dark theme."));
            }

            // The same with no server listening.
            try
            {
                // Set before the session starts and restored right after; the test relies on the
                // app having read the dead address during startup.
                Environment.SetEnvironmentVariable(AppConfig.SERVER_URL_VARIABLE, "http://127.0.0.1:9/");
                using var app = new AppSession();
                Environment.SetEnvironmentVariable(AppConfig.SERVER_URL_VARIABLE, _server.Url);
                app.Tap("lc_b_signin_anonym");
                app.FirstSetup("Office");
                if (app.Until(() => app.Find("btnClose") != null, 5000)) app.Tap("btnClose");
                TapMenu(app, Resource.String.feedback);
                var toasts = StandInHost.Toasts.Count;
                app.Type("fragment_feedback_et_email", "carl@example.com");
                app.Type("fragment_feedback_et_message", "Crash on start");
                app.Tap("fragment_feedback_lb_save");
                // The failed request is reported to the user with the failure toast.
                Assert.True(app.Until(() => Toasted(app, toasts, Resource.String.send_my_suggestion_fail)));
            }
            finally
            {
                // Restored even if an assertion throws, so later tests in the collection reach the
                // fixture's server.
                Environment.SetEnvironmentVariable(AppConfig.SERVER_URL_VARIABLE, _server.Url);
            }
        }
    }
}
