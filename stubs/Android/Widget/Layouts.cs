// A plain stand-in of the Android platform for running the app on .NET: layouts, scroll views,
// images, progress bars, toasts and the date/time picker widgets.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly HashSet<LayoutRules> _rules = new HashSet<LayoutRules>();

            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public void AddRule(LayoutRules verb) => _rules.Add(verb);
        }
    }

    public enum LayoutRules
    {
        CenterInParent = 13,
    }

    public class ScrollView : FrameLayout
    {
        private int _scrollX;
        private int _scrollY;

        public ScrollView(Context context) : base(context) { }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        /// <summary>
        /// Unlike the platform, x and y are not clamped to the child's size, so any value is kept
        /// and passed to OnScrollChanged.
        /// </summary>
        public void ScrollTo(int x, int y)
        {
            int oldX = _scrollX, oldY = _scrollY;
            _scrollX = x;
            _scrollY = y;
            if (oldX != x || oldY != y) OnScrollChanged(x, y, oldX, oldY);
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Android.Net.Uri ImageUri { get; private set; }

        public void SetImageURI(Android.Net.Uri uri) => ImageUri = uri;

        /// <summary>The drawable resource last set (0 for none).</summary>
        internal int ImageResourceId { get; private set; }

        internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            var src = attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, "src");
            if (src != null && src.StartsWith("@") && int.TryParse(src.Substring(1), out var id)) ImageResourceId = id;
        }

        public void SetImageResource(int resId) => ImageResourceId = resId;

        /// <summary>
        /// Ignored in this stub. The platform tints the image with the color.
        /// </summary>
        public void SetColorFilter(Color color) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Any value is kept in this stub. The platform clamps progress to the bar's range.
        /// </summary>
        public int Progress { get; set; }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A shown toast's text is kept (in order) for the host to print.</summary>
    public class Toast : Java.Lang.Object
    {
        internal static readonly List<string> ShownList = new List<string>();
        private readonly string _text;

        private Toast(string text) { _text = text; }

        internal static IReadOnlyList<string> Shown
        {
            get { lock (ShownList) return ShownList.ToArray(); }
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));

        /// <summary>
        /// The text is only recorded and the duration is ignored. The platform draws the toast on
        /// screen for a short or long time.
        /// </summary>
        public void Show()
        {
            lock (ShownList) ShownList.Add(_text);
        }
    }

    /// <summary>Picks a date: three fields (year, month 1-12, day) a person can type into.</summary>
    public class DatePicker : FrameLayout
    {
        private readonly EditText _year, _month, _day;
        private IOnDateChangedListener _listener;
        private bool _updating;

        public interface IOnDateChangedListener : IJavaObject
        {
            void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth);
        }

        public DatePicker(Context context) : base(context)
        {
            var row = new LinearLayout(context);
            _year = Field(context, "year");
            _month = Field(context, "month");
            _day = Field(context, "day");
            row.AddView(_year);
            row.AddView(_month);
            row.AddView(_day);
            AddView(row);
        }

        private EditText Field(Context context, string name)
        {
            var field = new EditText(context) { Id = ResourceTable.GetId("id", name, framework: true) };
            field.AddTextChangedListener(new Changed(this));
            return field;
        }

        public int Year => Number(_year);

        /// <summary>Zero-based, as on the platform.</summary>
        public int Month => Number(_month) - 1;

        public int DayOfMonth => Number(_day);

        /// <summary>
        /// These values are only stored, so the fields still accept dates outside MinDate and
        /// MaxDate. The platform's picker refuses such dates.
        /// </summary>
        public long MinDate { get; set; }

        public long MaxDate { get; set; }

        public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
        {
            UpdateDate(year, monthOfYear, dayOfMonth);
            _listener = onDateChangedListener;
        }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            _updating = true;
            _year.Text = year.ToString(CultureInfo.InvariantCulture);
            _month.Text = (month + 1).ToString(CultureInfo.InvariantCulture);
            _day.Text = dayOfMonth.ToString(CultureInfo.InvariantCulture);
            _updating = false;
        }

        /// <summary>
        /// Text that is not a number reads as 0, and no range is checked, so a month of 13 or a day
        /// of 40 passes through. The platform's picker holds only valid dates.
        /// </summary>
        private static int Number(TextView field) => int.TryParse(field.Text, out var n) ? n : 0;

        private sealed class Changed : Java.Lang.Object, Android.Text.ITextWatcher
        {
            private readonly DatePicker _picker;
            public Changed(DatePicker picker) { _picker = picker; }
            public void AfterTextChanged(Android.Text.IEditable s)
            {
                if (!_picker._updating)
                    _picker._listener?.OnDateChanged(_picker, _picker.Year, _picker.Month, _picker.DayOfMonth);
            }
            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after) { }
            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count) { }
        }
    }

    /// <summary>Picks a time: two fields (hour 0-23, minute) a person can type into.</summary>
    public class TimePicker : FrameLayout
    {
        private readonly EditText _hour, _minute;

        public TimePicker(Context context) : base(context)
        {
            var row = new LinearLayout(context);
            _hour = new EditText(context) { Id = ResourceTable.GetId("id", "hour", framework: true) };
            _minute = new EditText(context) { Id = ResourceTable.GetId("id", "minute", framework: true) };
            row.AddView(_hour);
            row.AddView(_minute);
            AddView(row);
        }

        public int Hour
        {
            get => int.TryParse(_hour.Text, out var h) ? h : 0;
            set => _hour.Text = value.ToString(CultureInfo.InvariantCulture);
        }

        public int Minute
        {
            get => int.TryParse(_minute.Text, out var m) ? m : 0;
            set => _minute.Text = value.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Ignored in this stub, where the hour field always takes 0-23.
        /// </summary>
        internal void SetIs24HourView(bool is24HourView) { }
    }
}
