/*
 * Forwards page events from the older AndroidX ViewPager to up to three delegates. The
 * parameterless constructor sets none of them, and any unset delegate drops its event.
 */
using Android.Runtime;
using AndroidX.ViewPager.Widget;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class PageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
    {
        private Action<int, float, int> _onPageScrolled;
        private Action<int> _onPageScrollStateChanged;
        private Action<int> _onPageSelected;
        public PageChangeListener()
        {
        }

        public PageChangeListener(Action<int,float,int> onPageScrolled, Action<int> onPageScrollStateChanged, Action<int> onPageSelected)
        {
            this._onPageScrolled = onPageScrolled;
            this._onPageScrollStateChanged = onPageScrollStateChanged;
            this._onPageSelected = onPageSelected;
        }

        /// <summary>
        /// position is the first page being shown, and positionOffset is the fraction moved toward
        /// the next page, from 0 to 1. positionOffsetPixels gives the same offset in pixels.
        /// </summary>
        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
            _onPageScrolled?.Invoke(position, positionOffset, positionOffsetPixels);
        }

        public void OnPageScrollStateChanged(int state)
        {
            _onPageScrollStateChanged?.Invoke(state);
        }

        public void OnPageSelected(int position)
        {
            _onPageSelected?.Invoke(position);
        }
    }
}
