/*
 * A text watcher for a money field. It rewrites the edited text to use the locale decimal
 * separator and reports each parseable value to an optional callback.
 */
using System;
using Android.Text;
using Android.Widget;
using Java.Lang;
using Java.Text;
using Java.Util;

namespace WorkingTimer.AndroidCommon.Utils
{
    public class MoneyTextWatcher : Java.Lang.Object, ITextWatcher, INoCopySpan
    {
        private readonly EditText _editor;
        private readonly Action<decimal> _onChange;

        public bool CanInvokeCallback { get; set; } = true;

        public MoneyTextWatcher(EditText editor, Action<decimal> onChange = null)
        {
            _editor = editor;
            _onChange = onChange;
        }

        public void AfterTextChanged(IEditable s)
        {
        }

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
            var separator = DecimalFormatSymbols.Instance.DecimalSeparator;
            var txt = s.ToString().Replace('.', separator);
            // Exactly two separators means a second one was typed, and the last character is
            // dropped on the assumption that it is the extra one. With a comma separator, "12,5."
            // becomes "12,5," and then "12,5".
            if (System.Linq.Enumerable.Count(txt, x => x == separator) == 2)
            {
                txt = txt.Substring(0, txt.Length - 1);
            }

            if (!s.ToString().Equals(txt))
            {
                // Writing the text back fires this watcher again, and that pass finds nothing to
                // change.
                _editor.Text = txt;
            }

            try
            {
                _editor.SetSelection(txt.Length);
                // When CanInvokeCallback is false, the text is still normalised but nothing is
                // reported.
                if (CanInvokeCallback && decimal.TryParse(txt, out var money))
                {
                    _onChange?.Invoke(money);
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
