// A plain stand-in of the Android platform for running the app on .NET: Android.Text (text
// watchers, editable and spannable text, underline spans, the date-format helpers).
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Java.Lang;

namespace Android.Text
{
    public interface ITextWatcher : IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(ICharSequence s, int start, int count, int after);
        void OnTextChanged(ICharSequence s, int start, int before, int count);
    }

    public interface INoCopySpan : IJavaObject { }

    public interface IEditable : ICharSequence { }

    /// <summary>A text view's text as the watchers see it.</summary>
    internal sealed class Editable : Java.Lang.Object, IEditable
    {
        private readonly string _text;
        public Editable(string text) { _text = text ?? string.Empty; }
        public int Length() => _text.Length;
        public override string ToString() => _text;
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
    }

    /// <summary>Text with spans (the stand-in keeps the spans but draws nothing).</summary>
    public class SpannableString : Java.Lang.Object, ICharSequence
    {
        private readonly string _text;
        private readonly List<(Java.Lang.Object What, int Start, int End)> _spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(string source) { _text = source ?? string.Empty; }


        public int Length() => _text.Length;

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => _spans.Add((what, start, end));

        public override string ToString() => _text;
    }
}

namespace Android.Text.Style
{
    public class UnderlineSpan : Java.Lang.Object { }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>True when the default locale writes times without AM/PM.</summary>
        public static bool Is24HourFormat(Context context) =>
            !Java.Util.Locale.Default.Culture.DateTimeFormat.ShortTimePattern.Contains('t');

        /// <summary>The short date format of the default locale.</summary>
        public static Java.Text.DateFormat GetDateFormat(Context context) =>
            Java.Text.DateFormat.GetDateInstance(Java.Text.DateFormat.Short);
    }
}
