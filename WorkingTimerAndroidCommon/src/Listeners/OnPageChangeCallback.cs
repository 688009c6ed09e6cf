/*
 * Subclasses ViewPager2's page-change callback and keeps a page-selection function given at
 * construction. Its selection and scroll-state overrides hand each event to the base
 * implementation.
 */
using Android.Runtime;
using AndroidX.ViewPager2.Widget;
using System;
using System.Threading.Tasks;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class OnPageChangeCallback : ViewPager2.OnPageChangeCallback
    {
        private readonly Func<int, Task> _onSelected;

        public OnPageChangeCallback(Func<int, Task> onSelected)
        {
            _onSelected = onSelected;
        }

        public async override void OnPageSelected(int position)
        {
            base.OnPageSelected(position);
        }
        
        public async override void OnPageScrollStateChanged(int state)
        {
            base.OnPageScrollStateChanged(state);
        }
    }
}
