// A plain stand-in of the Android platform for running the app on .NET: java.text.DateFormat and
// SimpleDateFormat. A SimpleDateFormat holds a Java pattern ("MMM d, yyyy h:mm a") and formats by
// converting it to a .NET custom format of the locale's CultureInfo. The style instances
// (GetDateInstance(Short/Medium/Long/Full) ...) take their patterns from the culture's
// DateTimeFormatInfo, converted to Java patterns: Short = ShortDatePattern, Medium = the long date
// without the weekday and with abbreviated months ("MMM d, yyyy" in en-US), Long = the long date
// without the weekday, Full = LongDatePattern; for times Short = ShortTimePattern, the others
// LongTimePattern. Dates are shown in the local time zone (TimeZoneInfo.Local).
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Java.Util;

namespace Java.Text
{
    public abstract class DateFormat : Java.Lang.Object
    {
        public const int Full = 0;
        public const int Long = 1;
        public const int Medium = 2;
        public const int Short = 3;
        public const int Default = Medium;

        public static DateFormat GetDateInstance(int style) => GetDateInstance(style, Locale.Default);

        public static DateFormat GetDateInstance(int style, Locale locale) =>
            new SimpleDateFormat(JavaPattern.FromNet(DatePattern(style, locale.Culture), locale.Culture), locale);

        public static DateFormat GetTimeInstance(int style) => GetTimeInstance(style, Locale.Default);

        public static DateFormat GetTimeInstance(int style, Locale locale) =>
            new SimpleDateFormat(JavaPattern.FromNet(TimePattern(style, locale.Culture), locale.Culture), locale);

        public static DateFormat GetDateTimeInstance(int dateStyle, int timeStyle) =>
            GetDateTimeInstance(dateStyle, timeStyle, Locale.Default);

        public static DateFormat GetDateTimeInstance(int dateStyle, int timeStyle, Locale locale) =>
            new SimpleDateFormat(
                JavaPattern.FromNet(DatePattern(dateStyle, locale.Culture), locale.Culture) + " " +
                JavaPattern.FromNet(TimePattern(timeStyle, locale.Culture), locale.Culture),
                locale);

        public abstract string Format(Date date);

        private static string DatePattern(int style, CultureInfo culture)
        {
            var f = culture.DateTimeFormat;
            switch (style)
            {
                case Short: return f.ShortDatePattern;
                case Full: return f.LongDatePattern;
                case Long: return WithoutWeekday(f.LongDatePattern);
                case Medium: return Regex.Replace(WithoutWeekday(f.LongDatePattern), "(?<!M)MMMM(?!M)", "MMM");
                default: throw new Java.Lang.IllegalArgumentException("Illegal date style " + style);
            }
        }

        private static string TimePattern(int style, CultureInfo culture)
        {
            var f = culture.DateTimeFormat;
            switch (style)
            {
                case Short: return f.ShortTimePattern;
                case Medium:
                case Long:
                case Full: return f.LongTimePattern;
                default: throw new Java.Lang.IllegalArgumentException("Illegal time style " + style);
            }
        }

        /// <summary>"dddd, MMMM d, yyyy" → "MMMM d, yyyy"; "yyyy年M月d日dddd" → "yyyy年M月d日".</summary>
        private static string WithoutWeekday(string pattern)
        {
            var result = Regex.Replace(pattern, @"dddd*[,،]?\s*", string.Empty);
            return result.Trim(' ', ',', '\u00A0', '\u202F');
        }
    }

    public class SimpleDateFormat : DateFormat
    {
        private readonly string _pattern;
        private readonly string _netPattern;
        private readonly Locale _locale;

        public SimpleDateFormat(string pattern) : this(pattern, Locale.Default) { }

        public SimpleDateFormat(string pattern, Locale locale)
        {
            _pattern = pattern ?? throw new ArgumentNullException(nameof(pattern));
            _locale = locale ?? Locale.Default;
            _netPattern = JavaPattern.ToNet(_pattern);
        }

        /// <summary>The Java pattern, e.g. "M/d/yyyy".</summary>
        public string ToPattern() => _pattern;

        /// <summary>The Java pattern; its separators are already the locale's.</summary>
        public string ToLocalizedPattern() => _pattern;

        public override string Format(Date date)
        {
            if (date == null)
                throw new ArgumentNullException(nameof(date));
            return date.ToLocal().ToString(_netPattern, _locale.Culture);
        }
    }

    /// <summary>Converts date patterns between Java's SimpleDateFormat and .NET's custom formats.</summary>
    internal static class JavaPattern
    {
        /// <summary>A Java pattern as a .NET custom format: "EEE, MMM d 'at' h:mm a" → "ddd, MMM d \a\t h:mm tt".</summary>
        public static string ToNet(string java)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < java.Length)
            {
                char c = java[i];
                if (c == '\'')
                {
                    if (i + 1 < java.Length && java[i + 1] == '\'')
                    {
                        AppendNetLiteral(sb, '\'');
                        i += 2;
                        continue;
                    }
                    i++;
                    while (i < java.Length)
                    {
                        if (java[i] == '\'')
                        {
                            if (i + 1 < java.Length && java[i + 1] == '\'') { AppendNetLiteral(sb, '\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        AppendNetLiteral(sb, java[i]);
                        i++;
                    }
                    continue;
                }
                if (!IsAsciiLetter(c))
                {
                    AppendNetLiteral(sb, c);
                    i++;
                    continue;
                }
                int n = RunLength(java, i);
                i += n;
                switch (c)
                {
                    case 'G': sb.Append("gg"); break;
                    case 'y': case 'Y': case 'u': sb.Append(n == 2 ? "yy" : "yyyy"); break;
                    case 'M': case 'L': sb.Append('M', Math.Min(n, 4)); break;
                    case 'd': sb.Append('d', Math.Min(n, 2)); break;
                    case 'E': case 'c': sb.Append(n >= 4 ? "dddd" : "ddd"); break;
                    case 'a': sb.Append("tt"); break;
                    case 'H': case 'k': sb.Append('H', Math.Min(n, 2)); break;
                    case 'h': case 'K': sb.Append('h', Math.Min(n, 2)); break;
                    case 'm': sb.Append('m', Math.Min(n, 2)); break;
                    case 's': sb.Append('s', Math.Min(n, 2)); break;
                    case 'S': sb.Append('f', Math.Min(n, 7)); break;
                    case 'z': case 'Z': case 'X': case 'x': sb.Append("zzz"); break;
                    default: throw new Java.Lang.IllegalArgumentException("Illegal pattern character '" + c + "'");
                }
            }
            // A lone letter would be read by .NET as a standard format ("d" = short date).
            return sb.Length == 1 ? "%" + sb : sb.ToString();
        }

        /// <summary>A .NET custom format as a Java pattern, with the culture's separators written out:
        /// "dddd, MMMM d, yyyy" → "EEEE, MMMM d, yyyy"; "h:mm tt" → "h:mm a".</summary>
        public static string FromNet(string net, CultureInfo culture)
        {
            var sb = new StringBuilder();
            var literal = new StringBuilder();
            int i = 0;
            while (i < net.Length)
            {
                char c = net[i];
                if (c == '\'' || c == '"')
                {
                    i++;
                    while (i < net.Length && net[i] != c)
                    {
                        if (net[i] == '\\' && i + 1 < net.Length) i++;
                        literal.Append(net[i]);
                        i++;
                    }
                    i++;
                    continue;
                }
                if (c == '\\')
                {
                    if (i + 1 < net.Length) literal.Append(net[i + 1]);
                    i += 2;
                    continue;
                }
                if (c == '%') { i++; continue; }
                if (c == ':') { literal.Append(culture.DateTimeFormat.TimeSeparator); i++; continue; }
                if (c == '/') { literal.Append(culture.DateTimeFormat.DateSeparator); i++; continue; }
                if (!IsAsciiLetter(c))
                {
                    literal.Append(c);
                    i++;
                    continue;
                }
                int n = RunLength(net, i);
                i += n;
                string field;
                switch (c)
                {
                    case 'd': field = n == 1 ? "d" : n == 2 ? "dd" : n == 3 ? "EEE" : "EEEE"; break;
                    case 'M': field = new string('M', Math.Min(n, 4)); break;
                    case 'y': field = n <= 2 ? "yy" : "yyyy"; break;
                    case 'h': case 'H': case 'm': case 's': field = new string(c, Math.Min(n, 2)); break;
                    case 't': field = "a"; break;
                    case 'f': case 'F': field = new string('S', n); break;
                    case 'z': field = n >= 3 ? "XXX" : "X"; break;
                    case 'K': field = "XXX"; break;
                    case 'g': field = "G"; break;
                    default: literal.Append(c, n); continue;
                }
                FlushJavaLiteral(sb, literal);
                sb.Append(field);
            }
            FlushJavaLiteral(sb, literal);
            return sb.ToString();
        }

        private static int RunLength(string s, int start)
        {
            int n = 1;
            while (start + n < s.Length && s[start + n] == s[start]) n++;
            return n;
        }

        private static bool IsAsciiLetter(char c) => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');

        private static void AppendNetLiteral(StringBuilder sb, char c)
        {
            if (IsAsciiLetter(c) || c == '\'' || c == '"' || c == '\\' || c == '%' || c == ':' || c == '/')
                sb.Append('\\');
            sb.Append(c);
        }

        /// <summary>Writes literal text Java's way: quoted when it holds letters, a quote doubled.</summary>
        private static void FlushJavaLiteral(StringBuilder sb, StringBuilder literal)
        {
            if (literal.Length == 0)
                return;
            var text = literal.ToString().Replace("'", "''");
            bool hasLetter = false;
            foreach (var ch in text) hasLetter |= IsAsciiLetter(ch);
            if (hasLetter) sb.Append('\'').Append(text).Append('\'');
            else sb.Append(text);
            literal.Clear();
        }
    }
}
