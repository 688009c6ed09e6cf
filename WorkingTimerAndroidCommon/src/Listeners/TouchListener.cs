/*
 * Adapts a delegate to Android's touch listener. The delegate's return value tells Android whether
 * the touch was consumed, and a delegate must be set before touches arrive.
 */
using Android.Runtime;
using Android.Views;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class TouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private Func<View, MotionEvent, bool> _onTouch;

        public TouchListener()
        {
        }

        public TouchListener(Func<View, MotionEvent, bool> onTouch) : this()
        {
            _onTouch = onTouch;
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            return _onTouch(v, e);
        }
    }
}
