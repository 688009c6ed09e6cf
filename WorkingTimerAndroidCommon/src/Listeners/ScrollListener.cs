/*
 * Routes AbsListView scroll events, such as those from a ListView, to two optional delegates. With
 * the parameterless constructor or null delegates, the events are ignored.
 */
using Android.Runtime;
using Android.Widget;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class ScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
    {
        private Action<AbsListView, int, int, int> _onScroll;
        private Action<AbsListView, ScrollState> _onScrollStateChanged;

        public ScrollListener()
        {
        }

        public ScrollListener(Action<AbsListView, int, int, int> onScroll, Action<AbsListView, ScrollState> onScrollStateChanged) : this()
        {
            _onScroll = onScroll;
            _onScrollStateChanged = onScrollStateChanged;
        }

        /// <summary>
        /// The delegate gets the index of the first visible row, the number of visible rows and the
        /// adapter's total item count.
        /// </summary>
        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            _onScroll?.Invoke(view, firstVisibleItem, visibleItemCount, totalItemCount);
        }

        public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
        {
            _onScrollStateChanged?.Invoke(view, scrollState);
        }
    }
}
