/*
 * Calls one delegate each time the view tree finishes a global layout pass. With the parameterless
 * constructor or a null delegate, layouts pass silently.
 */
using Android.Runtime;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class GlobalLayoutListener : Java.Lang.Object, Android.Views.ViewTreeObserver.IOnGlobalLayoutListener
    {
        private Action _callback;
        
        public GlobalLayoutListener()
        {
        }

        public GlobalLayoutListener(Action onGlobalLayout) : this()
        {
            _callback = onGlobalLayout;
        }

        public void OnGlobalLayout()
        {
            _callback?.Invoke();
        }
    }
}
