/*
 * End-to-end UI tests that drive the app through AppSession against the server of the "server"
 * collection. They cover the work counter with its pause, the records table and period navigation,
 * the day editor, bulk insert, notes, breaks and a profile's planned times. The helpers turn a tap
 * on a button into the steps of its picker dialog, find a table row by its day number, and read
 * records back through WorkDayManager inside app.Wait, so each UI result is checked against stored
 * data. Each test starts its own anonymous session and works on today's date, so what is checked
 * depends on the current day and weekday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.App;
using WorkingTimer.Core.Enums;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;
using Xunit;

namespace WorkingTimer.Tests
{
    /// <summary>The work counter, the records table and the day, bulk, note and break editors.</summary>
    [Collection("server")]
    public class RecordsJobsTests
    {
        readonly ServerFixture _server;

        public RecordsJobsTests(ServerFixture server) => _server = server;

        /// <summary>
        /// Opens the time picker behind the given button, types the hour and minute into its
        /// fields, and confirms with button1, the dialog's positive button.
        /// </summary>
        static void PickTime(AppSession app, string id, int hour, int minute)
        {
            app.Tap(id);
            app.Type("hour", hour.ToString());
            app.Type("minute", minute.ToString());
            app.Tap("button1");
        }

        /// <summary>
        /// The same steps for the date picker: year, month and day fields, then button1.
        /// </summary>
        static void PickDate(AppSession app, string id, DateTime date)
        {
            app.Tap(id);
            app.Type("year", date.Year.ToString());
            app.Type("month", date.Month.ToString());
            app.Type("day", date.Day.ToString());
            app.Tap("button1");
        }

        /// <summary>The table row of that day (its first line).</summary>
        static Android.Views.View Row(AppSession app, int day)
            => Enumerable.Range(1, 40).Select(n => app.Find("f_record_base", n)).TakeWhile(v => v != null)
                .FirstOrDefault(v => v.FindViewById<TextView>(Resource.Id.tvDay).Text == day.ToString());

        /// <summary>
        /// Row checks at most 40 f_record_base views and stops at the first missing one. A day
        /// without a row therefore gives null here instead of throwing, so Until loops can poll
        /// this before the table is filled.
        /// </summary>
        static string RowText(AppSession app, int day, int id) => Row(app, day)?.FindViewById<TextView>(id).Text;

        /// <summary>
        /// Unlike RowText, this throws if the row is missing, because it taps the view directly.
        /// Idle runs afterwards so the tap is handled before the test goes on.
        /// </summary>
        static void TapInRow(AppSession app, int day, int id)
        {
            StandInHost.Tap(Row(app, day).FindViewById(id));
            app.Idle();
        }

        /// <summary>
        /// Formats with the session's own preferences, so the expected text follows whatever clock
        /// setting the app has.
        /// </summary>
        static string Time(AppSession app, int minutes) => DateTimeUtils.FormatTime(app.Get<IPreferenceStore>(), minutes, true);

        /// <summary>
        /// Returns the stored records of one date for the selected profile, awaited through
        /// app.Wait.
        /// </summary>
        static List<WorkDay> Records(AppSession app, DateTime date)
            => app.Wait(() => app.Get<WorkDayManager>().GetWorkDaysByDate(date.Day, date.Month, date.Year, app.Get<Identity>().SelectedProfile.Id));

        [Fact]
        public void APauseStopsTheCounterButtonAndTheStoppedRecordKeepsItAsBreak()
        {
            using var app = AppSession.Anonymous();
            var prefs = app.Get<IPreferenceStore>();
            // The start is moved 30 minutes back, so the counter already has time on it once
            // started.
            prefs.SetValue("START_TIME", DateTimeOffset.Now.AddMinutes(-30).ToUnixTimeMilliseconds());
            // With the counter off the pause switch takes no tap.
            app.Tap("llPause");
            // This holds only if the switch is disabled and no pause time was stored.
            Assert.False(app.Find("sPause").Enabled || prefs.GetValue("PAUSE_TIME", 0L) > 0);

            app.Tap("bCountingOnOff");
            Assert.True(app.Until(() => !string.IsNullOrEmpty(app.Text("tvCounter"))));
            Assert.Equal(app.Activity.GetString(Resource.String.stop_counting), app.Text("tvCountingTitle"));
            // Starting a pause disables the counter button, so the counter cannot be stopped
            // during a pause.
            app.Tap("sPause");
            Assert.True(app.Until(() => !string.IsNullOrEmpty(app.Text("tvPause"))));
            Assert.False(app.Find("bCountingOnOff").Enabled);

            // The pause start is moved 10 minutes back, so ending it now gives the 0:10 break that
            // the editor shows after the stop.
            prefs.SetValue("PAUSE_TIME", DateTimeOffset.Now.AddMinutes(-10).ToUnixTimeMilliseconds());
            app.Tap("sPause");
            Assert.True(app.Find("bCountingOnOff").Enabled);
            app.Tap("bCountingOnOff");

            Assert.True(app.Until(() => app.Find("fDayEdit") != null));
            Assert.Equal("0:10", app.Text("bBreak"));
            Assert.Equal(app.Activity.GetString(Resource.String.start_counting), app.Activity.FindViewById<TextView>(Resource.Id.tvCountingTitle).Text);

            // With "show edit" off a stop opens no editor, and the main screen shows the saved hours.
            app.Tap("ibBack");
            // Captured before the second run, so the wait below can detect the change once the new
            // record is saved.
            var hours = app.Text("tvWorkedHours");
            prefs.SetValue("counter-show-edit", false);
            prefs.SetValue("START_TIME", DateTimeOffset.Now.AddMinutes(-20).ToUnixTimeMilliseconds());
            app.Tap("bCountingOnOff");
            Assert.True(app.Until(() => !string.IsNullOrEmpty(app.Text("tvCounter"))));
            app.Tap("bCountingOnOff");
            // hours is passed as the message, so a timeout shows the unchanged value.
            Assert.True(app.Until(() => app.Text("tvWorkedHours") != hours), hours);
            Assert.Null(app.Find("fDayEdit"));
        }

        [Fact]
        public void TheTableShowsThePeriodItsRecordsAndOpensADayOnARowTap()
        {
            using var app = AppSession.Anonymous();
            var today = DateTime.Today;
            var profile = app.Get<Identity>().SelectedProfile;
            // A four-hour record today, 480 to 720 minutes, produces the 4:00h summary checked
            // below.
            app.Wait(() => app.Get<WorkDayManager>().CreateWorkDay(new WorkDay(today, profile.Id) { InTime = 8 * 60, OutTime = 12 * 60 }, profile));

            app.Tap("menuNavigationRecords");
            // Waits until the date pager holds 3 pages before navigating.
            Assert.True(app.Until(() => ((AndroidX.ViewPager.Widget.ViewPager)app.Find("svpTableDates")).Adapter.Count == 3));
            var period = app.Text("tvSelectedMonth");
            app.Tap("ibMonthPrev");
            // The previous period of this fresh session has no records, so its summary reads
            // 0:00h.
            Assert.True(app.Until(() => app.Text("tvSelectedMonth") != period && app.Text("tvSummaryHrs") == "0:00h"));
            app.Tap("ibMonthNext");
            // Going forward again must bring back the same period label and today's row with 8:00
            // as its in-time.
            Assert.True(app.Until(() => app.Text("tvSelectedMonth") == period && RowText(app, today.Day, Resource.Id.tv_time_in) == Time(app, 8 * 60)));
            Assert.Equal("4:00h", app.Text("tvSummaryHrs"));
            // Only the endings are checked, because the month fund and the count of working days
            // vary with the current month.
            Assert.EndsWith(" h", app.Text("tvMonthFund"));
            Assert.Matches(@"^\d+ working days$", app.Text("tvWorkingDayes"));

            TapInRow(app, today.Day, Resource.Id.tvDay);
            Assert.True(app.Until(() => app.Find("fDayEdit") != null));
            Assert.Equal(DateTimeUtils.FormatDate(today.Year, today.Month, today.Day), app.Text("tvDate"));
            Assert.Equal("4:00", app.Text("tvHoursWorked"));
        }

        [Fact]
        public void TheDayEditorSavesTimesMoneyAndNoteAndDeletesAfterConfirming()
        {
            using var app = AppSession.Anonymous();
            var today = DateTime.Today;
            app.Tap("menuNavigationRecords");
            app.Tap("fabActions");
            app.Tap("vMainActionRecord");
            Assert.True(app.Until(() => app.Find("fDayEdit") != null));

            PickTime(app, "bIn", 8, 0);
            PickTime(app, "bOut", 16, 30);
            PickTime(app, "bBreak", 0, 30);
            // 8:00 to 16:30 is 510 minutes; minus the 30-minute break that leaves 480, shown as
            // 8:00.
            Assert.Equal("8:00", app.Text("tvHoursWorked"));
            app.Tap("etMoneyPerHour");
            app.Type("etMoneyPerHour", "15");
            // With 480 minutes worked, a rate of 15 per hour gives 120 in the money field.
            Assert.Equal("120", app.Text("etMoney"));
            app.Tap("etMoney");
            app.Type("etMoney", "100");
            // The reverse direction: typing 100 as the total recomputes the rate as 100 / 8 =
            // 12.5. Each field is tapped to focus it before typing.
            Assert.Equal("12.5", app.Text("etMoneyPerHour"));
            app.Type("etNote", "Site visit");
            app.Tap("ctvCompensatoryTimeOff");
            // Toasts are counted before saving, so only the toasts raised by this save are
            // checked.
            var toasts = StandInHost.Toasts.Count;
            app.Tap("bSave");

            // Compensatory time off was ticked without enough balance. A toast says so, yet the
            // record is still saved, as the next checks show.
            Assert.Contains(app.Activity.GetString(Resource.String.not_enough_compensatory_time), StandInHost.Toasts.Skip(toasts));
            Assert.True(app.Until(() => RowText(app, today.Day, Resource.Id.tv_time_in) == Time(app, 8 * 60)));
            var record = Records(app, today).Single();
            // The tuple compares all four stored values at once: in 480, out 990, break 30 and
            // money 100.
            Assert.Equal((8 * 60, 16 * 60 + 30, 30L, 100m), (record.InTime, record.OutTime, record.BrkTime, record.Money));
            Assert.Equal("Site visit", app.Wait(() => app.Get<NoteManager>().GetNoteByDay(today.Day, today.Month, today.Year, record.ProfileId)).Content);

            TapInRow(app, today.Day, Resource.Id.tvDay);
            app.Tap("bDelete");
            // Delete first asks for confirmation; button1 confirms it.
            Assert.Equal(app.Activity.GetString(Resource.String.delete_are_you_sure), app.Text("message"));
            app.Tap("button1");
            // A day with no record shows "-" as its in-time.
            Assert.True(app.Until(() => RowText(app, today.Day, Resource.Id.tv_time_in) == "-"));
            Assert.Empty(Records(app, today));
        }

        [Fact]
        public void BulkInsertAsksForTheDaysThenFillsTheWeekdaysOfTheRange()
        {
            using var app = AppSession.Anonymous();
            // This is the Monday of the previous week. ((int)DayOfWeek + 6) % 7 counts the days
            // since Monday (Sunday, value 0, gives 6), and 7 more go back one week. On a Wednesday
            // that is 2 + 7 = 9 days back.
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7) - 7);
            app.Tap("menuNavigationRecords");
            app.Tap("fabActions");
            app.Tap("vMainActionBulkInsert");
            Assert.True(app.Until(() => app.Find("bFrom") != null));
            // There is no tvDate, because the bulk form takes a range instead of a single day.
            Assert.Null(app.Find("tvDate"));

            app.Tap("bSave");
            // Saving without a start day shows the required-field message. Trim removes
            // surrounding whitespace from the resource text before Contains runs.
            Assert.Contains(app.Activity.GetString(Resource.String.from_day_required).Trim(), app.Text("tv_message"));
            app.Tap("btn_close");

            PickDate(app, "bFrom", monday);
            PickDate(app, "bTo", monday.AddDays(6));
            PickTime(app, "bIn", 9, 0);
            PickTime(app, "bOut", 17, 0);
            app.Tap("bSave");

            Assert.True(app.Until(() => app.Find("fTable") != null));
            var profileId = app.Get<Identity>().SelectedProfile.Id;
            // The query spans monday to monday + 7, so every day of the picked seven-day range
            // falls inside it.
            var days = app.Wait(() => app.Get<WorkDayManager>().GetWorkDaysInPeriod(monday, monday.AddDays(7), profileId));
            // Only Monday through Friday get records; the weekend days of the range stay empty.
            Assert.Equal(Enumerable.Range(0, 5).Select(d => monday.AddDays(d).Day), days.Select(d => d.Day).OrderBy(d => d));
            // Each record runs from 540 to 1020 minutes.
            Assert.All(days, d => Assert.Equal((9 * 60L, 17 * 60L), (d.InTime, d.OutTime)));
        }

        [Fact]
        public void NotesAreSavedFromTheFabAndARowAndEmptyContentDeletesThem()
        {
            using var app = AppSession.Anonymous();
            var today = DateTime.Today;
            var profileId = app.Get<Identity>().SelectedProfile.Id;
            // Reads the note of a given day for the selected profile, or null if there is none.
            Note NoteOf(DateTime day) => app.Wait(() => app.Get<NoteManager>().GetNoteByDay(day.Day, day.Month, day.Year, profileId));

            app.Tap("menuNavigationRecords");
            app.Tap("fabActions");
            app.Tap("vMainActionNote");
            // A note added from the FAB defaults to today.
            Assert.Equal(DateTimeUtils.FormatDate(today.Year, today.Month, today.Day), app.Text("p_tv_date"));
            app.Type("p_et_content", "Dentist at noon");
            app.Tap("p_b_save");
            Assert.True(app.Until(() => NoteOf(today)?.Content == "Dentist at noon"));

            // The row's note icon appears once the note is saved; the row's diary button then
            // reopens the note with its content.
            Assert.True(app.Until(() => app.Find("ic_note") != null));
            TapInRow(app, today.Day, Resource.Id.btnDiaryNote);
            Assert.Equal("Dentist at noon", app.Text("p_et_content"));
            // Saving empty content deletes the note, so the lookup below returns null.
            app.Type("p_et_content", "");
            app.Tap("p_b_save");
            Assert.True(app.Until(() => NoteOf(today) == null));
        }

        [Fact]
        public void AddingABreakFromTheFabSavesABreakRecordAndSaysSo()
        {
            using var app = AppSession.Anonymous();
            var today = DateTime.Today;
            app.Tap("menuNavigationRecords");
            app.Tap("fabActions");
            app.Tap("vMainActionBreak");
            PickTime(app, "b_in", 12, 0);
            PickTime(app, "b_out", 12, 45);
            // 12:00 to 12:45 is shown as a 45-minute break.
            Assert.Equal("0:45", app.Text("b_break"));
            var toasts = StandInHost.Toasts.Count;
            app.Tap("b_save");

            Assert.True(app.Until(() => StandInHost.Toasts.Skip(toasts).Contains(app.Activity.GetString(Resource.String.break_added))));
            var record = Records(app, today).Single();
            // Stored with the Break record type, in-time 720 and out-time 765 minutes.
            Assert.Equal((WorkRecordType.Break, 12 * 60L, 12 * 60 + 45L), (record.RecordType, record.InTime, record.OutTime));
        }

        [Fact]
        public void PlannedTimesOfTheProfileFillTodayOnceADay()
        {
            using var app = AppSession.Anonymous();
            var today = DateTime.Today;
            app.Tap("bProfile");
            PickTime(app, "bProfilePlannedIn", 7, 30);
            // The planned times are 7:30 and 15:45, i.e. 450 and 945 minutes.
            PickTime(app, "bProfilePlannedOut", 15, 45);
            app.Tap("bCreateProfile");

            // On weekends no planned record is created, so the test stops after checking that.
            if (today.DayOfWeek == DayOfWeek.Saturday || today.DayOfWeek == DayOfWeek.Sunday)
            {
                Assert.Empty(Records(app, today));
                return;
            }
            Assert.True(app.Until(() => Records(app, today).Any()));
            var record = Records(app, today).Single();
            Assert.Equal((7 * 60 + 30L, 15 * 60 + 45L), (record.InTime, record.OutTime));

            var profile = app.Get<Identity>().SelectedProfile;
            // The filled record is deleted, then the profile is saved again. No new record may
            // appear the same day, because planned times fill a day only once.
            app.Wait(async () => { await app.Get<WorkDayManager>().DeleteWorkDay(record, profile); return 0; });
            app.Tap("bProfile");
            app.Tap("bCreateProfile");
            // Idle lets any refill run before the empty check.
            app.Idle();
            Assert.Empty(Records(app, today));
        }
    }
}
