/*
 * Passes each layout change of a view to one delegate. The delegate gets the new left, top, right
 * and bottom edges, then the old ones in the same order. A null delegate ignores the change.
 */
using Android.Runtime;
using Android.Views;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class LayoutChangeListener : Java.Lang.Object, View.IOnLayoutChangeListener
    {
        private readonly Action<View, int, int, int, int, int, int, int, int> _onChange;
        
        public LayoutChangeListener(Action<View, int, int, int, int, int, int, int, int> onChange)
        {
            _onChange = onChange;
        }
        
        public void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
        {
            _onChange?.Invoke(v, left, top, right, bottom, oldLeft, oldTop, oldRight, oldBottom);
        }
    }
}
