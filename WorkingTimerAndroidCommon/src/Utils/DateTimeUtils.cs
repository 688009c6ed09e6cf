/*
 * Formats durations, times of day, dates and date ranges for display. .NET dates are converted to
 * Java Date so that Java's locale-aware formatters can render them.
 */
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Text.RegularExpressions;
using Java.Text;
using Java.Util;

namespace WorkingTimer.AndroidCommon.Utils
{
    public static class DateTimeUtils
    {
		public const string EMPTY_TIME = "0:00";
		public const string LEAD_ZERO = "0";
		/// <summary>
		/// Matches one non-dot character followed by a run of y's, which strips the year from a
		/// short date pattern.
		/// </summary>
		private static readonly Regex NoYearRegex = new Regex("[^.][Yy]+", RegexOptions.Compiled);
		
        public static string FormatTime(IPreferenceStore preferenceStore, int hour, int minute, bool isTimeInDay = false) {
			// A negative sign on either part marks the whole result negative. From the minutes
			// overload, -75 becomes hour -1 and minute -15, shown as -1:15.
			var neg = hour < 0 || minute < 0;
			hour = Math.Abs(hour);
			minute = Math.Abs(minute);
            var is24Hour = preferenceStore.GetValue("use24HourFormat", false);
			// The locale's short-time format is used only for a valid time of day while the
			// 24-hour preference is off. Otherwise the result is hours plus zero-padded minutes,
			// so 2 and 5 give 2:05.
			return  !is24Hour && isTimeInDay && hour < 24 && minute < 60
                ? (neg ? "-" : String.Empty) + (DateFormat.GetTimeInstance(DateFormat.Short).Format(DateFromDateTime(new DateTimeOffset(2020, 1, 1, hour, minute,0, TimeSpan.Zero)))) 
                : $"{(neg ? "-" : String.Empty)}{hour}:{(minute > 9 ? "" : "0")}{minute}";
        }

        public static string FormatTime(IPreferenceStore preferenceStore, int timeInMinutes, bool isTimeInDay = false) {
            return FormatTime(preferenceStore, timeInMinutes / 60, timeInMinutes % 60, isTimeInDay);
        }
        
        public static string FormatDateTime(DateTimeOffset datetime, int dateFormat = DateFormat.Medium, int timeFormat = DateFormat.Medium) {
            return DateFormat.GetDateTimeInstance(dateFormat, timeFormat).Format(DateFromDateTime(datetime));
        }

        public static string FormatDate(int year, int month, int day)
        {
            DateTimeOffset dt = new DateTimeOffset(year, month, day, 0, 0, 0, TimeSpan.Zero);
            return DateFormat.GetDateInstance(DateFormat.Medium).Format(DateFromDateTime(dt));
        }

        public static string FormatShortDate(int month, int day) {
            // 2020 is a leap year, so day 29 of month 2 is accepted.
            DateTimeOffset dt = new DateTimeOffset(2020, month, day, 0, 0, 0, TimeSpan.Zero);
			string dateFormat = ((SimpleDateFormat)DateFormat.GetDateInstance(DateFormat.Short)).ToLocalizedPattern();
			// For the pattern M/d/yy, the regex removes /yy and leaves M/d, which
			// DateTimeOffset.ToString then applies.
			string format = NoYearRegex.Replace(dateFormat, string.Empty);
            return dt.ToString(format);
        }
        
        public static string FormatPeriod(int day, int month, int year, int dayCount)
        {
            var dt = new DateTime(year, month, day);
            // The range is inclusive. A dayCount of 1 shows the same day twice, and a dayCount of
            // 7 ends six days after the start.
            dt = dt.AddDays(dayCount - 1);
            return FormatShortDate(month, day) + " - " + FormatShortDate(dt.Month, dt.Day);
        }

        private static Date DateFromDateTime(DateTimeOffset date) {
            // The calendar starts at the current moment in the default time zone. Only date, hour
            // and minute are replaced, so seconds carry over and the offset is ignored.
            Calendar cal = Calendar.Instance;
            cal.Set(CalendarField.Year, date.Year);
            cal.Set(CalendarField.Month, date.Month - 1);
            cal.Set(CalendarField.DayOfMonth, date.Day);
            cal.Set(CalendarField.HourOfDay, date.Hour);
            cal.Set(CalendarField.Minute, date.Minute);
            return cal.Time;
        }
    }
}
