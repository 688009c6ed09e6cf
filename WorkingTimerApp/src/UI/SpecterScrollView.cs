/*
 * A ScrollView subclass, registered under a Java name so layouts can inflate it, that reports each
 * scroll position change to an optional callback and lets callers turn off touch scrolling with a
 * public flag. The flag is checked only in the two touch overrides: when it is false, the view
 * neither intercepts gestures from its children nor consumes its own.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Views.ViewGroup;
using Object = Java.Lang.Object;

namespace WorkingTimer.App.UI
{
    [Register("info.quadatix.components.SpecterScrollView")]
    public class SpecterScrollView : ScrollView
    {
        public IOnScrollChangedCallback OnScrollChangedCallback { get; set; }
        /// <summary>
        /// Defaults to true, so the view behaves like a plain ScrollView until a caller clears it.
        /// </summary>
        public Boolean IsScrollEnabled = true;

        public SpecterScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public SpecterScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SpecterScrollView(Context context) : base(context)
        {
        }

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);
            // The callback is optional; without one, only the base class handles the change.
            if (OnScrollChangedCallback != null)
            {
                OnScrollChangedCallback.OnScroll(l, t, oldl, oldt);
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // When scrolling is disabled, the && short-circuits, so the base method is never
            // called and the event goes to the children.
            return IsScrollEnabled && base.OnInterceptTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            return IsScrollEnabled && base.OnTouchEvent(ev);
        }
    }
}
