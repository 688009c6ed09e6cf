/*
 * Passes the three stages of a text change in an editable field to optional delegates. A null
 * delegate skips its stage.
 */
using Android.Runtime;
using Android.Text;
using Java.Lang;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class TextWatcherListener : Java.Lang.Object, ITextWatcher
    {
        private readonly Action<IEditable> _onAfterChange;
        private readonly Action<ICharSequence, int, int, int> _onBeforeChange;
        private readonly Action<ICharSequence, int, int, int> _onChange;

        public TextWatcherListener(Action<IEditable> onAfterChange, Action<ICharSequence, int, int, int> onBeforeChange, Action<ICharSequence, int, int, int> onChange)
        {
            this._onAfterChange = onAfterChange;
            this._onBeforeChange = onBeforeChange;
            this._onChange = onChange;
        }

        public void AfterTextChanged(IEditable s)
        {
            _onAfterChange?.Invoke(s);
        }

        /// <summary>
        /// Before the edit: count characters starting at start are about to be replaced by after
        /// new ones.
        /// </summary>
        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
            _onBeforeChange?.Invoke(s, start, count, after);
        }

        /// <summary>
        /// After the edit: count new characters starting at start have replaced before old ones.
        /// AfterTextChanged then receives the whole editable text.
        /// </summary>
        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
            _onChange?.Invoke(s, start, before, count);
        }
    }
}
