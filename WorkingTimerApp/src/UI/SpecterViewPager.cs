/*
 * A ViewPager that ignores touch until SetOnTouchEnabled(true) is called and that sizes its height
 * to its tallest child. Both touch overrides check the same private flag. OnMeasure first measures
 * every child with an unconstrained height, then passes the largest result to the base measure as
 * an exact height.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;
using static Android.Views.View;

namespace WorkingTimer.App.UI
{
    [Register("info.quadatix.components.SpecterViewPager")]
    public class SpecterViewPager : AndroidX.ViewPager.Widget.ViewPager
    {
        /// <summary>
        /// Starts false, so swiping does nothing until a caller enables it.
        /// </summary>
        private bool _isTouchEnabled;

        public SpecterViewPager(Context context) : base(context)
        {
        }

        public SpecterViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent @event)
        {
            return _isTouchEnabled && base.OnInterceptTouchEvent(@event);
        }

        public override bool OnTouchEvent(MotionEvent @event)
        {
            return _isTouchEnabled && base.OnTouchEvent(@event);
        }

        public void SetOnTouchEnabled(Boolean isEnabled)
        {
            _isTouchEnabled = isEnabled;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var height = 0;
            for (var i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                // An unspecified height lets each child report its full natural height instead of
                // being limited by the parent's spec.
                child.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                if (child.MeasuredHeight > height)
                    height = child.MeasuredHeight;
            }
            // If there are no children, or every child measures zero high, the caller's original
            // height spec is kept. Example: children 120 and 300 high give an exact height spec of
            // 300.
            if (height != 0)
                heightMeasureSpec = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);

            // The base class then measures and sizes the pager against the adjusted spec.
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
    }
}
