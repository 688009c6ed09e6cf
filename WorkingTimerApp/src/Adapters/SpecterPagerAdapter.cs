/*
 * Holds an ordered list of views that a ViewPager shows as pages, plus a separate title list
 * matched by index. AddView and RemoveView detach the adapter from the pager, edit the list, then
 * reattach it, so the pager rebuilds its pages. GetItemPosition reports PositionNone for any view
 * no longer in the list.
 */
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace WorkingTimer.App.Adapters
{
    public class SpecterPagerAdapter : PagerAdapter
    {
        /// <summary>
        /// Each page view is also its page key, since IsViewFromObject compares the view with the
        /// object by reference.
        /// </summary>
        private readonly List<View> views = new List<View>();
        private List<string> titles = new List<string>();

        public void SetTitles(List<string> titles)
        {
            this.titles = titles;
        }

        public override Android.OS.IParcelable SaveState()
        {
            return null;
        }

        public override int GetItemPosition(Java.Lang.Object obj)
        {
            int index = views.IndexOf((View)obj);
            // PositionNone tells the pager the page is gone so it can drop it.
            if (index == -1)
                return PositionNone;
            else
                return index;
        }

        public void ClearItems()
        {
            views.Clear();
        }

        public override Java.Lang.Object InstantiateItem(View container, int position)
        {
            View view = views[position];

            if (container != null && view != null && container is ViewGroup)
                ((ViewGroup)container).AddView(view);
            return view;
        }

        public override void DestroyItem(View container, int position, Java.Lang.Object obj)
        {
            // The bounds check skips removal when the position is past the end of the list, for
            // example after a view was removed.
            if (position < views.Count && container is ViewGroup)
                ((ViewGroup)container).RemoveView(views[position]);
        }

        public int GetCount()
        {
            return views.Count;
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object obj)
        {
            return view == obj;
        }

        public int AddView(View v, ViewPager pager)
        {
            return AddView(v, pager, views.Count);
        }

        public int AddView(View v, ViewPager pager, int position)
        {
            // Detaching and reattaching makes the pager read Count again and create its pages
            // afresh.
            pager.Adapter = null;
            views.Insert(position, v);
            pager.Adapter = this;
            return position;
        }

        public int RemoveView(ViewPager pager, View v)
        {
            // For a view that is not in the list, IndexOf gives -1 and RemoveAt throws
            // ArgumentOutOfRangeException.
            return RemoveView(pager, views.IndexOf(v));
        }

        public int RemoveView(ViewPager pager, int position)
        {
            pager.Adapter = null;
            views.RemoveAt(position);
            pager.Adapter = this;
            return position;
        }

        public View GetView(int position)
        {
            return views[position];
        }

        public override int Count => views.Count;

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            // With three views and two titles, the third page gets an empty title.
            var title = titles.Count > position ? titles[position] : string.Empty;
            return CharSequence.ArrayFromStringArray(new[] { title })[0];
        }
    }
}
