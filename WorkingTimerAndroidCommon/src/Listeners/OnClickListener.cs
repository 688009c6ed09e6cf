/*
 * Adapts a delegate to Android's click listener. The delegate is called without a null check, so
 * one must be supplied.
 */
using Android.Runtime;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class OnClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
    {
        private readonly Action<Android.Views.View> _onClick;
        public OnClickListener(Action<Android.Views.View> onClick)
        {
            _onClick = onClick;
        }

        public void OnClick(Android.Views.View v)
        {
            _onClick(v);
        }
    }
}
