/*
 * Hands each scroll change of a view to one delegate as a named tuple of new and old X and Y
 * offsets. The delegate is invoked without a null check, so it is required.
 */
using Android.Runtime;
using Android.Views;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class OnScrollChangeListener : Java.Lang.Object, View.IOnScrollChangeListener
    {
        private readonly Action<(int scrollX, int scrollY, int oldScrollX, int oldScrollY)> onScrollChange;

        public OnScrollChangeListener(Action<(int scrollX, int scrollY, int oldScrollX, int oldScrollY)> onScrollChange)
        {
            this.onScrollChange = onScrollChange;
        }

        public void OnScrollChange(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
        {
            onScrollChange.Invoke((scrollX, scrollY, oldScrollX, oldScrollY));
        }
    }
}
