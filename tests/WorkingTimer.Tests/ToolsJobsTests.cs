/*
 * UI tests that drive the app through AppSession by view id names, tapping, typing and polling
 * with Until. They then check screen text, toasts collected by StandInHost, stores resolved from
 * the app's container, and files written by ServerFixture. The "server" collection makes these
 * tests share one fixture and run one after another. A toast check first records how many toasts
 * exist and then looks only at later ones, so toasts from earlier steps or tests cannot satisfy
 * it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.App;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using Xunit;

namespace WorkingTimer.Tests
{
    /// <summary>The tools around the records: projects, reports, backup, settings, what's new and the small screens.</summary>
    [Collection("server")]
    public class ToolsJobsTests
    {
        readonly ServerFixture _server;

        public ToolsJobsTests(ServerFixture server) => _server = server;

        /// <summary>
        /// The what's-new dialog can appear on first start and would cover the screens the tests
        /// tap.
        /// </summary>
        static AppSession StartAnonymous()
        {
            var app = AppSession.Anonymous();
            CloseWhatsNew(app);
            return app;
        }

        static void CloseWhatsNew(AppSession app)
        {
            // If the close button does not appear within the 5000 limit, the session carries on
            // without failing.
            if (app.Until(() => app.Find("btnClose") != null, 5000)) app.Tap("btnClose");
        }

        /// <summary>
        /// In these tests row 2 opens settings, 3 projects, 5 rating, 6 what's new and 9 about.
        /// </summary>
        static void OpenLeftMenu(AppSession app, int row)
        {
            app.Tap("ibMenuLeft");
            app.Tap("textMenu", row);
        }

        static string Str(AppSession app, int id) => app.Activity.GetString(id);

        /// <summary>Lets the app work until a toast with that text shows after the first `seen` ones.</summary>
        static bool Toasted(AppSession app, int seen, int id) => app.Until(() => StandInHost.Toasts.Skip(seen).Contains(Str(app, id)));

        [Fact]
        public void ProjectsAreListedSavedWithTheirChecksStoppedAtTheFreeLimitShownWithStatsAndDeleted()
        {
            using var app = StartAnonymous();
            OpenLeftMenu(app, 3);
            app.Tap("bAddProject");
            // The same count is reused by every toast check in this test, so each check accepts
            // any toast raised since this point.
            var seen = StandInHost.Toasts.Count;
            app.Tap("bSave");
            Assert.True(Toasted(app, seen, Resource.String.miscellaneous_no_project_name));

            app.Type("etName", "Alpha");
            app.Type("etBudget", "500");
            // button1 is Android's positive dialog button; accepting the picker unchanged sets
            // today as the deadline, which the next assertion checks.
            app.Tap("tvDeadlineDate");
            app.Tap("button1");
            app.Tap("bSave");
            var today = DateTime.Now;
            Assert.True(app.Until(() => (app.Find("tvProjectDeadline") as TextView)?.Text.StartsWith(DateTimeUtils.FormatDate(today.Year, today.Month, today.Day)) == true));
            void Add(string name)
            {
                app.Tap("fabAddProject");
                app.Type("etName", name);
                app.Tap("bSave");
            }
            Add("Beta");
            // The second "Beta" is refused, so the form stays open and "Gamma" is typed into it.
            Add("Beta");
            Assert.True(Toasted(app, seen, Resource.String.miscellaneous_project_already_exists));
            app.Type("etName", "Gamma");
            app.Tap("bSave");
            // Alpha, Beta and Gamma save, and the fourth project raises the free-plan limit toast.
            Add("Delta");
            Assert.True(Toasted(app, seen, Resource.String.miscellaneous_free_plan_project_limit_reached));

            app.Tap("ibBack");
            // Row 3 of the list is Gamma, the third project saved.
            Assert.True(app.Until(() => (app.Find("tvProjectName", 3) as TextView)?.Text == "Gamma"));
            app.Tap("tvProjectName", 3);
            app.Tap("bProjectDelete");
            // After Gamma is deleted the store holds exactly Alpha and Beta, in that order.
            Assert.True(app.Until(() => app.Wait(() => app.Get<IProjectStore>().GetProjects()).Select(p => p.Name).SequenceEqual(new[] { "Alpha", "Beta" })));

            app.Tap("ibBack");
            app.Tap("menuNavigationRecords");
            app.Tap("tvDay", 2);
            app.Tap("bIn");
            // A record from 8 to 12 on the chosen day gives the 4:00 checked in the stats.
            app.Type("hour", "8");
            app.Tap("button1");
            app.Tap("bOut");
            app.Type("hour", "12");
            app.Tap("button1");
            app.Tap("sProjects");
            // Row 2 of the project spinner is Alpha.
            Assert.Equal("Alpha", (app.Find("text1", 2) as TextView)?.Text);
            app.Tap("text1", 2);
            app.Tap("bSave");
            OpenLeftMenu(app, 3);
            app.Tap("tvProjectName", 1);
            app.Tap("stats");
            Assert.Equal("1 " + Str(app, Resource.String.stats_working_days), app.Text("tvStatsWorkingDays"));
            Assert.Equal("4:00 " + Str(app, Resource.String.stats_working_time), app.Text("tvStatsWorkedHours"));
            // 4:00 worked shows as $48.00 against Alpha's $500.00 budget, which is 12 per hour.
            Assert.Equal("$48.00 / $500.00", app.Text("tvStatsEarnedMoney"));
        }

        [Fact]
        public void WorkReportIsMailedAsPdfUntilTheFreeTriesEndAtTheRewardedAdOffer()
        {
            // A unique address lets Mail find this test's message among everything in the shared
            // outbox.
            var email = $"boss{Guid.NewGuid():N}@example.com";
            using var app = StartAnonymous();
            app.Tap("menuNavigationRecords");
            app.Tap("fabActions");
            app.Tap("vMainActionWorkReport");
            var seen = StandInHost.Toasts.Count;
            // With the email field empty, sending is refused with a toast.
            app.Tap("btnDeny");
            Assert.True(Toasted(app, seen, Resource.String.WorkReportEmptyEmail));

            app.Type("etEmail", email);
            app.Tap("rbPdf");
            // The PDF and Excel choices are radio buttons, so picking PDF unchecks Excel.
            Assert.False(((RadioButton)app.Find("rbExcel")).Checked);
            app.Tap("btnDeny");
            Assert.True(Toasted(app, seen, Resource.String.WorkReportEmailSucceded));
            // Picks the outbox .txt file whose text contains this test's recipient line.
            string Mail() => _server.Outbox().Where(f => f.EndsWith(".txt")).FirstOrDefault(f => File.ReadAllText(f).Contains("To: " + email));
            Assert.True(app.Until(() => Mail() != null));
            Assert.Contains("Attachment: ", File.ReadAllText(Mail()));
            // The PDF attachment shares the message's path prefix, that is, its name with
            // "work-report.txt" removed.
            Assert.True(_server.Outbox().Any(f => f.StartsWith(Mail().Replace("work-report.txt", "")) && f.EndsWith(".pdf")));

            app.Tap("bSoonest");
            // The preference holds Unix milliseconds, so a value past the current UTC time means
            // the rate prompt was pushed into the future.
            Assert.True(app.Get<IPreferenceStore>().GetValue("next_rate_propmt", 0L) > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            // The first report counts as sent number 1; this loop sends numbers 2 to 4, all of
            // which still succeed.
            for (var sent = 1; sent < 4; sent++)
            {
                seen = StandInHost.Toasts.Count;
                app.Tap("fabActions");
                app.Tap("vMainActionWorkReport");
                app.Tap("btnDeny");
                Assert.True(Toasted(app, seen, Resource.String.WorkReportEmailSucceded));
            }

            // The fifth attempt shows the offer dialog with a confirm button and no email field.
            app.Tap("fabActions");
            app.Tap("vMainActionWorkReport");
            Assert.True(app.Until(() => app.Find("btnConfirm") != null));
            Assert.Null(app.Find("etEmail"));
            app.Tap("btnConfirm");
            // A condition that is never true turns Until into a plain one-second wait; the dialog
            // must still be open after it.
            app.Until(() => false, 1000);
            Assert.NotNull(app.Find("btnConfirm"));
        }

        [Fact]
        public void BackupIsWrittenAndRestoringItReplacesTheDataChangedSince()
        {
            using var app = StartAnonymous();
            OpenLeftMenu(app, 2);
            var seen = StandInHost.Toasts.Count;
            app.Tap("b_backup");
            Assert.True(Toasted(app, seen, Resource.String.msg_success_backup));
            // Before any backup the label reads the prefix followed by " -".
            Assert.NotEqual(Str(app, Resource.String.last_backup) + " -", app.Text("tv_last_backup"));

            app.Tap("ibBack");
            OpenLeftMenu(app, 3);
            app.Tap("bAddProject");
            app.Type("etName", "Alpha");
            app.Tap("bSave");
            // This project is added after the backup, so the restore should remove it.
            Assert.True(app.Until(() => app.Wait(() => app.Get<IProjectStore>().GetProjects()).Length == 1));

            app.Tap("ibBack");
            OpenLeftMenu(app, 2);
            app.Tap("b_restore");
            // Confirms the restore prompt.
            app.Tap("button1");
            Assert.True(Toasted(app, seen, Resource.String.msg_success_restore));
            Assert.Empty(app.Wait(() => app.Get<IProjectStore>().GetProjects()));
        }

        [Fact]
        public void SettingsShowTheSyncStateSwitchToTwentyFourHourTimesAndSendTheDump()
        {
            // Starts with no account: it signs up with a unique address and completes first setup
            // before the checks.
            using var app = new AppSession();
            app.Tap("fcl_b_create_screen_sign_up");
            app.Type("si_et_first_name", "Ann");
            app.Type("si_et_last_name", "Lee");
            app.Type("si_et_email", $"u{Guid.NewGuid():N}@example.com");
            app.Type("si_et_password", "password1");
            app.Tap("si_b_submit");
            app.FirstSetup("Shop");
            CloseWhatsNew(app);
            // Settings are checked only after every event has synced, so the label must read as
            // synced and be coloured green.
            Assert.True(app.Until(() => app.Wait(() => app.Get<SyncManager>().UnsyncedEventCount()) == 0));

            OpenLeftMenu(app, 2);
            Assert.StartsWith(Str(app, Resource.String.last_sync) + " ", app.Text("tv_last_sync"));
            Assert.True(app.Until(() => app.Text("tv_unsynced_events") == Str(app, Resource.String.events_synced)));
            Assert.Equal(AndroidX.Core.Content.ContextCompat.GetColor(app.Activity, Resource.Color.colorGreen), ((TextView)app.Find("tv_unsynced_events")).CurrentTextColor);
            // The backup button is not shown for this signed-in account.
            Assert.Null(app.Find("b_backup"));

            var dumps = Path.Combine(_server.DataFolder, "debug-data");
            // The dump folder may not exist yet, so the file count starts at 0, and any new file
            // proves the dump arrived.
            var before = Directory.Exists(dumps) ? Directory.GetFiles(dumps).Length : 0;
            app.Tap("b_dump_data");
            Assert.True(app.Until(() => Directory.Exists(dumps) && Directory.GetFiles(dumps).Length > before));

            // After an update the events marked as unhandled are handled again (signed-in users keep events).
            var prefs = app.Get<IPreferenceStore>();
            // The newest event id is stored under the per-user key before the package-replaced
            // broadcast is sent.
            var lastEvent = app.Wait(() => app.Get<IWTEventStore>().GetEventsFromId(0)).Max(e => e.Id);
            var mark = $"frst_invld_event_id_{app.Get<Identity>().GetUserId()}";
            prefs.SetValue(mark, lastEvent);
            Application.Context.SendBroadcast(new Intent(Intent.ActionMyPackageReplaced));
            // A default of -1 keeps a missing key from passing as 0.
            Assert.True(app.Until(() => prefs.GetValue(mark, -1L) == 0));

            app.Tap("cb_use_24_hour_format");
            app.Tap("ibBack");
            app.Tap("menuNavigationRecords");
            app.Tap("tvDay", 2);
            app.Tap("bIn");
            app.Type("hour", "17");
            app.Tap("button1");
            // With 24-hour format on, 17 shows as 17:00.
            Assert.Equal("17:00", app.Text("bIn"));
        }

        [Fact]
        public void WhatsNewShowsTheServersPageOnceAndFromTheMenu()
        {
            using var app = AppSession.Anonymous();
            // Waits for the dialog the first start opens by itself.
            Assert.True(app.Until(() => StandInHost.OpenDialogs.Any() && app.Find("webViewWhatsNew") != null));
            var url = ((WebView)app.Find("webViewWhatsNew")).Url;
            Assert.StartsWith(_server.Url, url);
            using (var http = new HttpClient())
                Assert.Contains("<h1>What&#39;s new</h1>", http.GetStringAsync(url).Result);
            app.Tap("btnClose");

            var shownAgain = false;
            // A second attempt for the same platform and language must not call the callback,
            // proving the page is shown only once; returning 0 gives Wait a value.
            app.Wait(async () => { await app.Get<WhatsNewManager>().TryShowWhatsNew(_ => shownAgain = true, "android", "eng"); return 0; });
            Assert.False(shownAgain);

            // The menu entry opens the page again regardless of that.
            OpenLeftMenu(app, 6);
            Assert.NotNull(app.Find("fWhatsNew"));
            Assert.False(string.IsNullOrEmpty(((WebView)app.Find("webViewWhatsNew")).Url));
        }

        [Fact]
        public void AboutRatingHelpStoragePermissionAndTheSystemBroadcastsDoTheirPart()
        {
            using var app = StartAnonymous();
            OpenLeftMenu(app, 9);
            Assert.NotNull(app.Find("iAbout"));
            app.Tap("ibBack");
            OpenLeftMenu(app, 5);
            // Rating hands the app store's details URI to an external intent rather than opening a
            // screen.
            Assert.True(app.Until(() => StandInHost.ExternalIntents.LastOrDefault()?.Data?.ToString().StartsWith("market://details?id=") == true));

            app.Tap("textMenu", 1);
            app.Tap("b_help_profile_work_time");
            Assert.Equal(Str(app, Resource.String.help_profile_work_time), app.Text("tv_message"));
            app.Tap("btn_close");

            app.Tap("ibBack");
            // The permission is withheld only inside this block; the finally clears the set so no
            // later test inherits it.
            StandInHost.UngrantedPermissions.Add(Android.Manifest.Permission.WriteExternalStorage);
            try
            {
                OpenLeftMenu(app, 2);
                var seen = StandInHost.Toasts.Count;
                app.Tap("b_backup");
                // Backup first shows the storage rationale, and after OK the permission is
                // granted, the set empties and the backup succeeds.
                Assert.Equal(Str(app, Resource.String.rationale_external_storage), app.Text("tv_message"));
                app.Tap("b_ok");
                Assert.True(Toasted(app, seen, Resource.String.msg_success_backup));
                Assert.Empty(StandInHost.UngrantedPermissions);
            }
            finally { StandInHost.UngrantedPermissions.Clear(); }

            var prefs = app.Get<IPreferenceStore>();
            // A subscription token and product id are saved, then a Wi-Fi state broadcast is sent;
            // the test waits until the product id reads empty.
            prefs.SetValue("subscriptionAnonymToken", Guid.NewGuid().ToString());
            prefs.SetValue("subscription-product-id", "remove_ads_sub");
            Application.Context.SendBroadcast(new Intent("android.net.wifi.STATE_CHANGE"));
            Assert.True(app.Until(() => prefs.GetValue("subscription-product-id", "") == ""));
        }
    }
}
