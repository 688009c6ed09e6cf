// A plain stand-in of the Android platform for running the app on .NET: java.util.Date (a point in
// time as milliseconds since 1970 UTC) and java.util.Calendar (the Gregorian calendar in the
// machine's local time zone, TimeZoneInfo.Local). Calendar is lenient as in Java: a day or month out
// of range rolls over into the next month or year.
using System;

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        /// <summary>Now.</summary>
        public Date() : this(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) { }

        /// <summary>Milliseconds since 1970-01-01 00:00 UTC.</summary>
        public Date(long milliseconds) { Time = milliseconds; }

        /// <summary>Milliseconds since 1970-01-01 00:00 UTC.</summary>
        public long Time { get; set; }

        internal DateTimeOffset ToLocal() =>
            TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(Time), TimeZoneInfo.Local);

        /// <summary>Java's form: "Mon Jan 06 14:03:00 +00:00 2020".</summary>
        public override string ToString() =>
            ToLocal().ToString("ddd MMM dd HH:mm:ss zzz yyyy", System.Globalization.CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is Date other && other.Time == Time;

        public override int GetHashCode() => Time.GetHashCode();
    }

    /// <summary>The fields of a Calendar that the app sets, with Java's numbers.</summary>
    public enum CalendarField
    {
        Year = 1,
        Month = 2,
        DayOfMonth = 5,
        HourOfDay = 11,
        Minute = 12,
        Second = 13,
        Millisecond = 14,
    }

    public class Calendar : Java.Lang.Object
    {
        // The local wall-clock fields; Month counts from 0 as in Java.
        private int _year, _month, _day, _hour, _minute, _second, _millisecond;

        private Calendar(Date time) { Time = time; }

        /// <summary>A new calendar set to now, in the local time zone.</summary>
        public static Calendar Instance => new Calendar(new Date());

        /// <summary>Sets one field of the local date and time (Month counts from 0).</summary>
        public void Set(CalendarField field, int value)
        {
            switch (field)
            {
                case CalendarField.Year: _year = value; break;
                case CalendarField.Month: _month = value; break;
                case CalendarField.DayOfMonth: _day = value; break;
                case CalendarField.HourOfDay: _hour = value; break;
                case CalendarField.Minute: _minute = value; break;
                case CalendarField.Second: _second = value; break;
                case CalendarField.Millisecond: _millisecond = value; break;
                default: throw new ArgumentOutOfRangeException(nameof(field));
            }
        }

        /// <summary>The point in time the fields name, read in the local time zone.</summary>
        public Date Time
        {
            get
            {
                var local = new DateTime(_year, 1, 1, 0, 0, 0, DateTimeKind.Unspecified)
                    .AddMonths(_month)
                    .AddDays(_day - 1)
                    .AddHours(_hour)
                    .AddMinutes(_minute)
                    .AddSeconds(_second)
                    .AddMilliseconds(_millisecond);
                var zone = TimeZoneInfo.Local;
                // A wall-clock time skipped by a daylight-saving change is read one hour later, as Java does.
                if (zone.IsInvalidTime(local))
                    local = local.AddHours(1);
                var offset = zone.GetUtcOffset(local);
                return new Date(new DateTimeOffset(local, offset).ToUnixTimeMilliseconds());
            }
            set
            {
                var local = value.ToLocal();
                _year = local.Year;
                _month = local.Month - 1;
                _day = local.Day;
                _hour = local.Hour;
                _minute = local.Minute;
                _second = local.Second;
                _millisecond = local.Millisecond;
            }
        }
    }
}
