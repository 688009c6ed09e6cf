/*
 * Java-object holder for one row of a day-records list. It carries the work day id and note, the
 * date split into day, month and year, and preformatted time, break, hours and overtime strings.
 * It also carries row colours and flags for the day's kind and the row's place in the list.
 */
using System;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Widget;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.App.Models
{
    public class RecordRowViewModel : Java.Lang.Object
    {
        public long WorkDayId { get; set; }
        public Note Note { get; set; }
        public string StatusText { get; set; }
        public string DayCode { get; set; }

        public bool IsSpecial { get; set; }
        /// <summary>
        /// New rows start valid and blank until set otherwise.
        /// </summary>
        public bool IsValid { get; set; } = true;
        public bool IsBlank { get; set; } = true;

        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public string TimeIn { get; set; }
        public string TimeOut { get; set; }
        public string TimeBreak { get; set; }
        public string Hours { get; set; }
        public string OverTime { get; set; }
        public Color BackColor { get; set; }
        public Color FontColor { get; set; }
        public Color OverTimeColor { get; set; }
        public bool IsFirstLine { get; set; }
        public bool IsLastLine { get; set; }
        
        public bool IsOverNight { get; set; }

        public bool UseShifts { get; set; }
        /// <summary>
        /// Defaults to true, unlike the other finance and shift flags.
        /// </summary>
        public bool UseFinances { get; set; } = true;
        public bool IsHolidayNative { get; set; }
        public bool IsDoctorVisit { get; set; }
        public bool IsTechnicalDay { get; set; }
        public bool IsPending { get; set; }

        public string BackStatusText { get; set; }
    }
}
