/*
 * Converts between clock text and minute counts, and renders minute or second counts as clock
 * strings. The three static methods share no state and can be called in any order.
 */
using LorneVex.Core;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace WorkingTimer.App.Utils
{
    [Obsolete]
    public static class FormatUtils
    {
        private const string TIME_PATTERN = @"([01]?[0-9]|2[0-3]):[0-5][0-9]";

        [Obsolete]
        public static long? String2Time(string dt)
        {
            if (string.IsNullOrEmpty(dt))
            {
                return 0L; // 0 long (zero time)
            }
            else
            {
                // IsMatch finds an H:MM with hour 0–23 anywhere in the text. The whole text is
                // then split on ':' and its first two parts are parsed, so "8:30" gives 8*60+30 =
                // 510 minutes.
                if (new Regex(TIME_PATTERN).IsMatch(dt))
                {
                    var ts = dt.Split(':');
                    return (60 * long.Parse(ts[0])) + long.Parse(ts[1]);
                }
            }
            // Non-empty text without the pattern yields null, while null or empty text yields 0.
            return null;
        }

        [Obsolete]
        public static string Time2String(long dt, bool withSec = false, bool emptyWhenZero = false)
        {
            var isNegative = dt < 0;
            // With emptyWhenZero set, zero and every negative value, including -1, give an empty
            // string.
            if (emptyWhenZero && dt <= 0)
                return string.Empty;

            if (dt == 0)
            {
                return withSec ? "0:00:00" : "0:00";
            }
            else if (dt == -1)
            {
                return "-";
            }
            else
            {
                if (!withSec)
                {
                    // Without seconds the input counts minutes, so it is scaled to seconds first.
                    // For example, 125 becomes 7500, giving h=2 and m=5, so the result is "2:05",
                    // and -90 gives "-1:30".
                    dt *= 60;
                }

                if (isNegative)
                    dt *= -1;

                var h = dt >= 3600 ? dt / 3600 : 0;
                var m = (dt / 60) - (h * 60);
                var s = dt - (h * 3600) - (m * 60);

                var result = h.ToString() + ":" + (m <= 9 ? "0" : "") + m;

                if (withSec)
                {
                    result += ":" + (s <= 9 ? "0" : "") + s;
                }

                if (isNegative)
                    result = "-" + result;

                return result;
            }
        }

        [Obsolete]
        public static string FormatTime(long time)
        {
            // Takes seconds and zero-pads each part, so 3725 gives "01:02:05". Hours above 99 are
            // printed in full.
            var s = time % 60;
            var h = time / 3600;
            var m = (time / 60) - (h * 60);

            var builder = new StringBuilder();
            if (h < 10) builder.Append("0");
            builder.Append(h);
            builder.Append(":");
            if (m < 10) builder.Append("0");
            builder.Append(m);
            builder.Append(":");
            if (s < 10) builder.Append("0");
            builder.Append(s);
            return builder.ToString();
        }
    }
}
