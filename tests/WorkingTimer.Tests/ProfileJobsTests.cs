/*
 * Drives the app as a person would, through AppSession's taps and typing, to check the main-screen
 * summary, overtime transfer, the year page, the profile limit, and a profile's prices and
 * calendar. Each test starts its own anonymous session, whose first setup makes the profile
 * "Office" with a wage of 12. Work days go straight to WorkDayManager through app.Wait, and
 * everything after that is checked on screen or through the app's managers. Every assertion waits
 * with Until, so slow UI work doesn't fail a test. Toast checks count the toasts first and then
 * look only at the ones shown after that.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using WorkingTimer.App;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Extensions;
using Xunit;

namespace WorkingTimer.Tests
{
    /// <summary>The main-screen summary, overtime transfer, year statistics, profiles and their prices and calendar.</summary>
    [Collection("server")]
    public class ProfileJobsTests
    {
        /// <summary>
        /// xUnit passes in the fixture shared by the "server" collection, and tests in one
        /// collection never run in parallel.
        /// </summary>
        readonly ServerFixture _server;

        public ProfileJobsTests(ServerFixture server) => _server = server;

        /// <summary>
        /// Read anew from the container on every call, so an Until condition sees a profile switch
        /// as soon as Identity records it.
        /// </summary>
        static Profile Selected(AppSession app) => app.Get<Identity>().SelectedProfile;

        /// <summary>A ten-hour record (8:00 to 18:00) on that day for the selected profile.</summary>
        static void TenHours(AppSession app, DateTime day)
        {
            // The profile is taken before the work starts, so the record belongs to the profile
            // selected at call time.
            var profile = Selected(app);
            // InTime and OutTime are minutes since midnight: 480 to 1080 gives 600 minutes, shown
            // as "10:00h". With the wage of 12 this is also the "$120.00" expected below.
            app.Wait(() => app.Get<WorkDayManager>().CreateWorkDay(new WorkDay(day, profile.Id) { InTime = 8 * 60, OutTime = 18 * 60 }, profile));
        }

        /// <summary>True when the app shows a toast with that text after the first `from` toasts.</summary>
        static bool Toasted(AppSession app, int from, string text) => app.Until(() => StandInHost.Toasts.Skip(from).Contains(text));

        /// <summary>
        /// Resolved on the current activity, so expected texts match whatever language the
        /// resources use.
        /// </summary>
        static string Str(AppSession app, int id) => app.Activity.Resources.GetString(id);

        /// <summary>The visible view with that id whose text is `text`.</summary>
        static View Named(AppSession app, string id, string text)
            => Enumerable.Range(1, 20).Select(n => app.Find(id, n)).FirstOrDefault(v => (v as TextView)?.Text == text);

        /// <summary>Opens the profile screen (of the selected profile, or a new one) and waits until it is filled in.</summary>
        static void OpenProfile(AppSession app, bool isNew = false)
        {
            // The marker is set before the tap, so a value left from an earlier visit can't end
            // the wait early. The screen always replaces it, with an empty string when Monday has
            // no hours.
            var calendar = app.Activity.FindViewById<TextView>(Resource.Id.tv_work_hours_monday);
            calendar.Text = "?";
            // A new profile is reached through the profile menu; the selected one opens from its
            // name button.
            if (isNew) app.Tap("ibProfiles");
            app.Tap(isNew ? "ibAddProfile" : "bProfile");
            Assert.True(app.Until(() => calendar.Text != "?"));
        }

        /// <summary>
        /// Switches the selected profile to a month work period and waits until the main screen is
        /// back.
        /// </summary>
        static void MonthPeriod(AppSession app)
        {
            OpenProfile(app);
            app.Tap("sWorkPeriod");
            // Chooses the first row of the work-period drop-down.
            app.Tap("text1", 1);
            app.Tap("bCreateProfile");
            Assert.True(app.Until(() => Selected(app).IsMonthWorkPeriod() && app.Find("tvWorkedHours") != null));
        }

        [Fact]
        public void MainScreenShowsTheMonthsHoursOvertimeColourAndMoneyOfAProject()
        {
            using var app = AppSession.Anonymous();
            var today = DateTime.Today;
            // Sunday is 0 in DayOfWeek, so 3 - DayOfWeek lands on the Wednesday of the current
            // week; for a Friday (5), 3 - 5 = -2.
            TenHours(app, today.AddDays(3 - (int)today.DayOfWeek));
            OpenProfile(app);
            app.Type("etProfileHolidays", "20");
            app.Tap("bCreateProfile");

            Assert.True(app.Until(() => app.Text("tvWorkedHours") == "10:00h" && app.Text("tvMainVacation")?.StartsWith("20") == true));
            var overtime = (TextView)app.Find("tvOverTime");
            // Overtime is red when negative (text starts with "-") and blue otherwise.
            var colour = overtime.Text.StartsWith("-") ? Resource.Color.app_red : Resource.Color.app_blue;
            Assert.Equal(ContextCompat.GetColor(app.Activity, colour), overtime.CurrentTextColor);
            Assert.Equal(today.Year.ToString(), app.Text("tvYear"));
            Assert.False(string.IsNullOrEmpty(app.Text("tvMonth")));

            // A flexible profile is a project: money takes the place of overtime; the eye blanks it.
            OpenProfile(app);
            app.Tap("cbProfileFlexible");
            app.Tap("bCreateProfile");
            // 10 hours at the wage of 12 gives $120.00.
            Assert.True(app.Until(() => app.Text("tvMoney") == "$120.00"));
            Assert.Null(app.Find("tvOverTime"));
            app.Tap("ibCashEye");
            // The eye leaves the money label empty instead of hiding the view.
            Assert.True(app.Until(() => app.Text("tvMoney") == string.Empty));
        }

        [Fact]
        public void LastMonthsOvertimeIsTransferredFromTheFabAndRemovedThroughTheTablesRevertButton()
        {
            using var app = AppSession.Anonymous();
            app.Tap("menuNavigationRecords");
            app.Tap("fabActions");
            // The transfer action isn't offered before the profile uses a month period; the second
            // tap closes the menu again.
            Assert.Null(app.Find("vMainActionTransferOvertime"));
            app.Tap("fabActions");

            MonthPeriod(app);
            var last = DateTime.Today.AddMonths(-1);
            // The loop stops as soon as AddDays rolls into the next month, so every weekday of
            // last month gets ten hours.
            for (var day = new DateTime(last.Year, last.Month, 1); day.Month == last.Month; day = day.AddDays(1))
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                    TenHours(app, day);
            // A day's planned hours share the month with its transferred overtime.
            app.Wait(async () => { await app.Get<IPeriodInfoStore>().Set(new DayInfo(Selected(app).Id, DateTime.Today.Year, DateTime.Today.Month, 1, 6)); return 0; });
            app.Tap("menuNavigationRecords");
            app.Tap("fabActions");
            app.Tap("vMainActionTransferOvertime");
            // The transfer dialog opens with nothing transferred yet.
            Assert.True(app.Until(() => app.Text("fom_tv_transferred_overtime") == "0:00"));

            // Later toast checks skip every toast shown before this point.
            var toasts = StandInHost.Toasts.Count;
            app.Type("fom_et_hours", "999");
            app.Tap("fom_b_transfer");
            // 999 hours is refused with a toast, and the dialog stays open for the next try.
            Assert.True(Toasted(app, toasts, Str(app, Resource.String.transferred_overtime_will_exceed_the_accessible1)));
            app.Type("fom_et_hours", "2");
            app.Tap("fom_b_transfer");
            // After 2 hours are transferred, the table's revert button shows that amount.
            Assert.True(app.Until(() => app.Text("bOvertimeTransferRevert")?.Contains("2:00") == true));

            app.Tap("bOvertimeTransferRevert");
            Assert.True(app.Until(() => app.Text("fom_tv_transferred_overtime") == "2:00"));
            app.Type("fom_et_hours", "3");
            app.Tap("fom_b_remove");
            // Removing 3 hours when only 2 were transferred is refused.
            Assert.True(Toasted(app, toasts, Str(app, Resource.String.the_overtime_can_not_be_removed1)));
            app.Type("fom_et_hours", "2");
            app.Tap("fom_b_remove");
            // Removing exactly the transferred 2 hours closes the dialog back to the table, and
            // the revert button is gone.
            Assert.True(app.Until(() => app.Find("fTable") != null && app.Find("bOvertimeTransferRevert") == null));
        }

        [Fact]
        public void YearPageShowsARowPerMonthWithHoursMoneyOvertimeAndPercent()
        {
            using var app = AppSession.Anonymous();
            MonthPeriod(app);
            var today = DateTime.Today;
            var day = new DateTime(today.Year, today.Month, 1);
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) day = day.AddDays(1);
            TenHours(app, day);

            app.Tap("menuNavigationYear");
            // The twelfth row exists and there is no thirteenth, one per month.
            Assert.True(app.Until(() => app.Find("textName", 12) != null));
            Assert.Equal(today.Year.ToString(), app.Text("txtActualYear"));
            Assert.Null(app.Find("textName", 13));
            // Rows are read 1-based with the month number, so this assumes January is the first
            // row.
            Assert.Equal("10:00 h", ((TextView)app.Find("childWorkedHours", today.Month)).Text);
            Assert.Equal("$120.00", ((TextView)app.Find("textMoney", today.Month)).Text);
            Assert.NotNull(app.Find("childOvertime", today.Month));
            // A whole number above zero, with no leading zero, followed by "%".
            Assert.Matches(new Regex("^[1-9][0-9]*%$"), (app.Find("projectPercentLabel", today.Month) as TextView)?.Text ?? string.Empty);
        }

        [Fact]
        public void ProfilesAreCheckedCreatedSelectedLimitedToFiveAndDeletedDownToTheCreateScreen()
        {
            using var app = AppSession.Anonymous();
            var toasts = StandInHost.Toasts.Count;
            OpenProfile(app, true);
            app.Tap("bCreateProfile");
            // An empty name gives a toast that starts with the invalid-name text.
            Assert.True(app.Until(() => StandInHost.Toasts.Skip(toasts).Any(t => t.StartsWith(Str(app, Resource.String.toast_prof_invalid_name)))));
            app.Type("etProfileName", new string('x', 21));
            app.Type("etProfileHolidays", "ten");
            app.Type("etProfileCash", "");
            app.Tap("bCreateProfile");
            // The 21-character name, "ten" holidays and empty cash produce a single toast that
            // joins the three messages in this order.
            Assert.True(Toasted(app, toasts, Str(app, Resource.String.toast_profile_name_long) + Str(app, Resource.String.toast_holidays_incorrect) + Str(app, Resource.String.toast_profile_invalid_cash)));

            foreach (var name in new[] { "Shop", "Bar", "Club", "Home" })
            {
                // The form stays open after a failed save, so the first name reuses it; later
                // names need a new form.
                if (app.Find("etProfileName") == null) OpenProfile(app, true);
                app.Type("etProfileName", name);
                app.Type("etProfileHolidays", "20");
                app.Type("etProfileCash", "10");
                app.Tap("bCreateProfile");
                Assert.True(app.Until(() => app.Get<Identity>().Profiles.Any(p => p.Name == name) && app.Find("tvWorkedHours") != null));
            }
            // With Office and these four, there are five profiles.
            Assert.True(Toasted(app, toasts, Str(app, Resource.String.toast_profile_added)));
            app.Tap("ibProfiles");
            app.Tap("ibAddProfile");
            // A sixth profile is refused with a toast, and no form opens.
            Assert.True(Toasted(app, toasts, Str(app, Resource.String.use_only_five_profiles)));
            Assert.Null(app.Find("etProfileName"));

            StandInHost.Tap(Named(app, "textProfile", "Shop"));
            Assert.True(app.Until(() => app.Text("bProfile") == "Shop" && Selected(app).Name == "Shop"));
            app.Tap("ibProfiles");
            // The profile menu's children are buttons, and the one labelled "Bar" is tapped.
            StandInHost.Tap(Enumerable.Range(0, ((ViewGroup)app.Find("llProfileMenu")).ChildCount)
                .Select(i => ((ViewGroup)app.Find("llProfileMenu")).GetChildAt(i)).First(v => ((Button)v).Text == "Bar"));
            Assert.True(app.Until(() => app.Text("bProfile") == "Bar" && Selected(app).Name == "Bar"));

            // left is the profile count expected after each delete, so five deletes go from 5 down
            // to 0.
            for (var left = 4; left >= 0; left--)
            {
                OpenProfile(app);
                app.Tap("bDeleteProfile");
                app.Tap("button1");
                // After the last delete there is no main screen, so the worked-hours view isn't
                // required.
                Assert.True(app.Until(() => app.Get<Identity>().Profiles.Count == left && (left == 0 || app.Find("tvWorkedHours") != null)));
            }
            // With no profiles left, the profile screen is a create screen with no way back.
            Assert.True(app.Until(() => app.Text("bCreateProfile") == Str(app, Resource.String.profile_create) && app.Find("ibBack") == null));
            Assert.Equal(Str(app, Resource.String.your_profile), app.Text("bProfile"));
        }

        [Fact]
        public void PricesAreResetAndSavedAndTheWorkCalendarIsSavedAndReset()
        {
            using var app = AppSession.Anonymous();
            var id = Selected(app).Id;
            var toasts = StandInHost.Toasts.Count;
            OpenProfile(app);
            app.Tap("itemFinModelTab");
            app.Tap("bResetFinModel");
            app.Tap("button1");
            Assert.True(Toasted(app, toasts, Str(app, Resource.String.toast_fin_model_reset)));
            var model = app.Wait(() => app.Get<FinancesManager>().GetModelByProfile(id));
            // A reset sets the overtime and Saturday prices to 12, the wage entered at first
            // setup.
            Assert.Equal((12m, 12m), (model.OverTime, model.Saturday));

            app.Type("etMoneyOvertime", "22.5");
            app.Type("etMoneySaturday", "");
            app.Tap("bSaveFinModel");
            Assert.True(Toasted(app, toasts, Str(app, Resource.String.dialog_fin_model_updated)));
            model = app.Wait(() => app.Get<FinancesManager>().GetModelByProfile(id));
            // The empty Saturday field is saved as 0, and the regular price keeps 12.
            Assert.Equal((22.5m, 0m, 12m), (model.OverTime, model.Saturday, model.Regular));

            app.Tap("itemCalendarTab");
            app.Tap("tv_work_hours_monday");
            app.Type("hour", "6");
            app.Type("minute", "30");
            app.Tap("button1");
            app.Tap("b_save_calendar");
            // Seven comma-separated day values, -1 for none; Monday's 6:30 is 390 minutes and sits
            // second.
            Assert.True(app.Until(() => app.Wait(() => app.Get<ProfileManager>().GetProfile(id)).WorkHoursPerDayStr == "-1,390,-1,-1,-1,-1,-1"));
            // A remove icon appears once Monday has saved hours.
            Assert.NotNull(app.Find("iv_remove_work_hours_monday"));

            app.Tap("b_reset_calendar");
            app.Tap("button1");
            // A calendar reset leaves the stored string null or empty instead of seven -1 values.
            Assert.True(app.Until(() => string.IsNullOrEmpty(app.Wait(() => app.Get<ProfileManager>().GetProfile(id)).WorkHoursPerDayStr)));
            Assert.True(app.Until(() => app.Text("tv_work_hours_monday") == string.Empty));
        }
    }
}
