/*
 * Forwards the ViewPager's selected page index to a delegate; scroll progress and scroll-state
 * changes are received but do nothing.
 */
using System;
using AndroidX.ViewPager.Widget;
using Java.Lang;
using Object = Java.Lang.Object;

namespace WorkingTimer.App.Implementations
{
    public class MainMenuOnPageChangeListener : Object, ViewPager.IOnPageChangeListener
    {
        private readonly Action<int> _onPageSelected;

        public MainMenuOnPageChangeListener(Action<int> onPageSelected)
        {
            _onPageSelected = onPageSelected;
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageScrollStateChanged(int state)
        {
            
        }

        /// <summary>
        /// Position is the zero-based index of the newly selected page; with a null delegate the
        /// change is ignored.
        /// </summary>
        public void OnPageSelected(int position)
        {
            _onPageSelected?.Invoke(position);
        }
    }
}
