// A plain stand-in of the Android platform for running the app on .NET: text views and buttons.
// Setting Text runs the text watchers (before, on, after), also when a watcher sets Text again;
// Checked fires CheckedChange when it changes; a click toggles a CompoundButton first.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = string.Empty;
        private ICharSequence _formatted;
        private List<ITextWatcher> _watchers;

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            var text = attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, "text");
            if (text != null) _text = ResolveAttributeText(text);
            var hint = attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, "hint");
            if (hint != null) Hint = ResolveAttributeText(hint);
        }

        private string ResolveAttributeText(string value) =>
            value.StartsWith("@") && int.TryParse(value.Substring(1), out var id) ? Context.GetString(id) : ResourceTable.ResolveText(value);

        public string Text
        {
            get => _text;
            set => SetTextAndNotify(value ?? string.Empty, null);
        }

        public ICharSequence TextFormatted
        {
            get => _formatted ?? new Java.Lang.String(_text);
            set => SetTextAndNotify(value?.ToString() ?? string.Empty, value);
        }

        public void SetText(int resid) => Text = Context.GetString(resid);

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; }

        public Typeface Typeface { get; set; }

        public PaintFlags PaintFlags { get; set; }

        /// <summary>The colour last set with SetTextColor.</summary>
        public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);

        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();

        public void AddTextChangedListener(ITextWatcher watcher) => (_watchers ??= new List<ITextWatcher>()).Add(watcher);

        /// <summary>Replaces the text; each watcher hears before, on and after, as on the platform.</summary>
        private void SetTextAndNotify(string value, ICharSequence formatted)
        {
            var old = _text;
            var watchers = _watchers?.ToArray() ?? System.Array.Empty<ITextWatcher>();
            foreach (var w in watchers) w.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, value.Length);
            _text = value;
            _formatted = formatted;
            OnTextSet();
            foreach (var w in watchers) w.OnTextChanged(new Java.Lang.String(value), 0, old.Length, value.Length);
            // Each watcher gets a fresh Editable built from the new string, so editing it in
            // AfterTextChanged does not change this view's text, unlike an Android EditText, whose
            // watchers are handed its own editable buffer.
            foreach (var w in watchers) w.AfterTextChanged(new Editable(value));
        }

        internal virtual void OnTextSet() { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Clickable = true; }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }

        /// <summary>The cursor position (kept, not drawn).</summary>
        internal int SelectionStart { get; private set; }

        public void SetSelection(int index)
        {
            // Out of range this throws .NET's IndexOutOfRangeException, where Android throws
            // java.lang.IndexOutOfBoundsException, so a catch written for the platform's exception
            // type does not catch it here.
            if (index < 0 || index > Text.Length) throw new IndexOutOfRangeException($"setSelection({index}) out of 0..{Text.Length}");
            SelectionStart = index;
        }

        internal override void OnTextSet() => SelectionStart = Math.Min(SelectionStart, Text.Length);
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context) { }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            _checked = attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, "checked") == "true";
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A change (also from code) raises CheckedChange.</summary>
        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        internal virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            // Always returns true here, whereas Android's CompoundButton.performClick returns
            // whether a click listener was called.
            return true;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A radio button only checks itself when clicked; in a RadioGroup the others uncheck.</summary>
        internal override void Toggle()
        {
            if (Checked) return;
            Checked = true;
            // Only a click unchecks the sibling buttons in this stub; setting Checked from code
            // leaves them checked, while Android's RadioGroup also unchecks the previously checked
            // button in that case.
            if (Parent is RadioGroup group)
                foreach (var other in group.Children.OfType<RadioButton>().Where(b => b != this)) other.Checked = false;
        }
    }

    /// <summary>Holds radio buttons of which one is checked at a time.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A checkable text; a click does not toggle it (the app's click handler does).</summary>
    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }

        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            Checked = attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, "checked") == "true";
        }

        public bool Checked { get; set; }
    }
}
