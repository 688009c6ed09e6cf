/*
 * Tests of the Android-side helpers in the StandInHost environment: PreferenceStore persistence in
 * a private temp folder, DateTimeUtils time formatting, and money handling in MoneyTextWatcher and
 * LocalFormatUtils. Each test instance gets a fresh folder and store and runs under en-US. Dispose
 * restores the earlier culture and removes the folder. The class belongs to the "server"
 * collection, so xUnit runs it serially with the other classes in that collection and starts their
 * shared ServerFixture.
 */
using System;
using System.Globalization;
using System.IO;
using Android.App;
using Android.Widget;
using WorkingTimer.AndroidCommon.Implementations;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedObjects.Models;
using Xunit;

namespace WorkingTimer.Tests
{
    [Collection("server")]
    public class PlatformTests : IDisposable
    {
        /// <summary>
        /// A unique folder name per test instance keeps one test's stored preferences from reaching
        /// another test.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "wt-prefs-" + Guid.NewGuid().ToString("N"));
        readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        readonly PreferenceStore _prefs;

        public PlatformTests()
        {
            // This is set before the store is built, so PreferenceStore keeps its data under this
            // folder.
            StandInHost.DataFolder = _folder;
            _prefs = new PreferenceStore(new Application(), "wt");
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            // Cleanup is best effort: an IOException is swallowed, so leftover files do not fail
            // the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void PreferencesKeepEachTypeAndGiveTheDefault()
        {
            _prefs.SetValue("s", "text");
            // The value is larger than int.MaxValue, so it reads back correctly only if the long
            // type is kept.
            _prefs.SetValue("l", 5_000_000_000L);
            _prefs.SetValue("i", 7);
            _prefs.SetValue("b", true);

            // A second store over the same folder shows that the values outlive the first
            // instance.
            StandInHost.DataFolder = _folder;
            var reread = new PreferenceStore(new Application(), "wt");
            Assert.Equal("text", reread.GetValue<string>("s"));
            Assert.Equal(5_000_000_000L, reread.GetValue<long>("l"));
            Assert.Equal(7, reread.GetValue<int>("i"));
            Assert.True(reread.GetValue("b", false));
            // An absent key returns the default passed in, here 42.
            Assert.Equal(42L, reread.GetValue("missing", 42L));

            reread.ClearValues("s");
            Assert.Null(reread.GetValue<string>("s"));
        }

        [Fact]
        public void TimesFollowTheClockSettingAndKeepTheSignOfDurations()
        {
            // 510 minutes is 8 h 30 min. The \s accepts any whitespace between the time and AM.
            Assert.Matches(@"^8:30\sAM$", DateTimeUtils.FormatTime(_prefs, 510, true));
            // 1805 minutes is more than a day, yet it is shown as 30:05 and not wrapped to a clock
            // time, even with the clock flag set.
            Assert.Equal("30:05", DateTimeUtils.FormatTime(_prefs, 30 * 60 + 5, true));
            // -90 minutes keeps its minus sign and is shown as -1:30.
            Assert.Equal("-1:30", DateTimeUtils.FormatTime(_prefs, -90));
            // After this preference is switched on, the same call gives 24-hour output: 1025
            // minutes becomes 17:05.
            _prefs.SetValue("use24HourFormat", true);
            Assert.Equal("17:05", DateTimeUtils.FormatTime(_prefs, 17 * 60 + 5, true));
        }

        [Fact]
        public void MoneyIsTypedWithTheLocaleSeparatorAndShownInTheProfileCurrency()
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var edit = new EditText(new Application());
            decimal typed = 0;
            edit.AddTextChangedListener(new MoneyTextWatcher(edit, m => typed = m));

            // Under de-DE the typed dot is rewritten to the locale's comma, and the parsed value
            // 12.5 reaches the callback.
            edit.Text = "12.5";
            Assert.Equal("12,5", edit.Text);
            Assert.Equal(12.5m, typed);
            // A second separator is dropped, so the text stays as it was.
            edit.Text = "12,5,";
            Assert.Equal("12,5", edit.Text);

            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            // The euro sign comes from the profile's EUR currency, while the number layout follows
            // en-US.
            Assert.Equal("€12.50", LocalFormatUtils.FormatMoney(new Profile { Currency = "EUR" }, 12.5m));
        }
    }
}
