/*
 * Callback that reports a scroll change with its new and old offsets.
 */
using Android.Views;

namespace WorkingTimer.App.UI
{
    public interface IOnScrollChangedCallback
    {
        void OnScroll(int l, int t, int oldl, int oldt);
    }
}
