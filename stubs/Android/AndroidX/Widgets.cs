// A plain stand-in of the Android platform for running the app on .NET: ViewPager (with
// PagerAdapter), DrawerLayout, ConstraintLayout with Group, and CardView. A pager instantiates
// every page and shows the current one; a drawer layout shows a drawer only while it is open.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal Action Changed;

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => InstantiateItem((View)container, position);

        public virtual Java.Lang.Object InstantiateItem(View container, int position) =>
            throw new NotSupportedException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => DestroyItem((View)container, position, @object);

        public virtual void DestroyItem(View container, int position, Java.Lang.Object @object) =>
            throw new NotSupportedException("Required method destroyItem was not overridden");

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        public virtual IParcelable SaveState() => null;

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class ViewPager : ViewGroup
    {
        private readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();
        private readonly List<Java.Lang.Object> _pages = new List<Java.Lang.Object>();
        private IOnPageChangeListener _singleListener;
        private PagerAdapter _adapter;
        private int _current;
        private bool _layoutPosted;
        private PageEvents _events;

        public ViewPager(Context context) : base(context) { }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// A page the app declared elsewhere in its layout moves into the pager (the app's pages
        /// stand in its layouts before they are paged).
        /// </summary>
        public override void AddView(View child, int index, LayoutParams @params)
        {
            (child.Parent as ViewGroup)?.RemoveView(child);
            base.AddView(child, index, @params);
        }

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageScrollStateChanged(int state);
            void OnPageSelected(int position);
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }

        private sealed class PageEvents : Java.Lang.Object, IOnPageChangeListener
        {
            public EventHandler<PageScrolledEventArgs> Scrolled;
            public ViewPager Owner;
            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) =>
                Scrolled?.Invoke(Owner, new PageScrolledEventArgs(position, positionOffset, positionOffsetPixels));
            public void OnPageScrollStateChanged(int state) { }
            public void OnPageSelected(int position) { }
        }

        public event EventHandler<PageScrolledEventArgs> PageScrolled
        {
            add
            {
                if (_events == null)
                {
                    _events = new PageEvents { Owner = this };
                    _listeners.Add(_events);
                }
                _events.Scrolled += value;
            }
            remove
            {
                if (_events != null) _events.Scrolled -= value;
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Add(listener);

        public void SetOnPageChangeListener(IOnPageChangeListener listener) => _singleListener = listener;

        /// <summary>Setting it destroys the old adapter's pages and instantiates every page of the new one.</summary>
        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.Changed = null;
                    for (var i = 0; i < _pages.Count; i++) _adapter.DestroyItem(this, i, _pages[i]);
                    _pages.Clear();
                    RemoveAllViews();
                }
                _adapter = value;
                if (_adapter == null) return;
                _adapter.Changed = Populate;
                _current = Math.Max(0, Math.Min(_current, _adapter.Count - 1));
                Populate();
                // The platform reports the current page as scrolled-to when it first lays the pager out.
                if (!_layoutPosted)
                {
                    _layoutPosted = true;
                    Looper.MainLooper.Post(() =>
                    {
                        _layoutPosted = false;
                        if (_adapter != null && _adapter.Count > 0) Dispatch(l => l.OnPageScrolled(_current, 0f, 0));
                    });
                }
            }
        }

        private void Populate()
        {
            foreach (var page in _pages.ToList())
            {
                // Only PositionNone is acted on here. Any other returned position, including a
                // moved one, leaves the page where it is, whereas Android reorders its pages by
                // the new positions.
                var position = _adapter.GetItemPosition(page);
                if (position == PagerAdapter.PositionNone)
                {
                    _adapter.DestroyItem(this, _pages.IndexOf(page), page);
                    _pages.Remove(page);
                }
            }
            // Android instantiates only the current page and its offscreen neighbours. This stub
            // instantiates every page of the adapter at once, appending the missing ones by
            // position.
            for (var i = _pages.Count; i < _adapter.Count; i++) _pages.Add(_adapter.InstantiateItem(this, i));
        }

        public int CurrentItem
        {
            get => _current;
            set => SetCurrentItem(value, false);
        }

        /// <summary>Moves to the page: listeners hear it selected, then scrolled to (offset 0), then idle.</summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            var count = _adapter?.Count ?? 0;
            if (count == 0) return;
            item = Math.Max(0, Math.Min(item, count - 1));
            if (item == _current) return;
            _current = item;
            Dispatch(l => l.OnPageSelected(item));
            Dispatch(l => l.OnPageScrolled(item, 0f, 0));
            Dispatch(l => l.OnPageScrollStateChanged(0));
        }

        private void Dispatch(Action<IOnPageChangeListener> call)
        {
            if (_singleListener != null) call(_singleListener);
            foreach (var listener in _listeners.ToArray()) call(listener);
        }

        /// <summary>
        /// In this stub a touch never changes the page, whereas on Android a swipe moves between
        /// pages.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public override bool OnTouchEvent(MotionEvent e) => true;

        internal override bool IsChildShown(View child) =>
            _adapter != null && _current < _pages.Count && _adapter.IsViewFromObject(child, _pages[_current]);
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;

        private readonly HashSet<View> _open = new HashSet<View>();
        private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
        private StateEvents _stateEvents;

        public DrawerLayout(Context context) : base(context) { }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IDrawerListener : IJavaObject
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }

        public class DrawerStateChangedEventArgs : EventArgs
        {
            public DrawerStateChangedEventArgs(int newState) { NewState = newState; }
            public int NewState { get; }
        }

        private sealed class StateEvents : Java.Lang.Object, IDrawerListener
        {
            public EventHandler<DrawerStateChangedEventArgs> Handlers;
            public DrawerLayout Owner;
            public void OnDrawerClosed(View drawerView) { }
            public void OnDrawerOpened(View drawerView) { }
            public void OnDrawerSlide(View drawerView, float slideOffset) { }
            public void OnDrawerStateChanged(int newState) => Handlers?.Invoke(Owner, new DrawerStateChangedEventArgs(newState));
        }

        public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged
        {
            add
            {
                if (_stateEvents == null)
                {
                    _stateEvents = new StateEvents { Owner = this };
                    _listeners.Add(_stateEvents);
                }
                _stateEvents.Handlers += value;
            }
            remove
            {
                if (_stateEvents != null) _stateEvents.Handlers -= value;
            }
        }

        /// <summary>
        /// Lock modes are ignored in this stub. On Android they stop the user from opening or
        /// closing a drawer by gesture.
        /// </summary>
        public void SetDrawerLockMode(int lockMode) { }

        /// <summary>gravity: (int)GravityFlags.Left or Right (start/end count as left/right).</summary>
        public void OpenDrawer(int gravity)
        {
            var drawer = FindDrawer(gravity);
            if (drawer == null || !_open.Add(drawer)) return;
            // Android animates a drawer and reports the settling state (2), many slide offsets,
            // then the idle state (0) over time. This stub sends them all at once with only the
            // final offset, so listeners see the drawer fully open before OpenDrawer returns.
            Notify(l => l.OnDrawerStateChanged(2));
            Notify(l => l.OnDrawerSlide(drawer, 1f));
            Notify(l => l.OnDrawerOpened(drawer));
            Notify(l => l.OnDrawerStateChanged(0));
        }

        public void CloseDrawer(int gravity)
        {
            var drawer = FindDrawer(gravity);
            if (drawer == null || !_open.Remove(drawer)) return;
            Notify(l => l.OnDrawerStateChanged(2));
            Notify(l => l.OnDrawerSlide(drawer, 0f));
            Notify(l => l.OnDrawerClosed(drawer));
            Notify(l => l.OnDrawerStateChanged(0));
        }

        public bool IsDrawerOpen(int gravity)
        {
            var drawer = FindDrawer(gravity);
            return drawer != null && _open.Contains(drawer);
        }

        private void Notify(Action<IDrawerListener> call)
        {
            foreach (var listener in _listeners.ToArray()) call(listener);
        }

        private View FindDrawer(int gravity)
        {
            // Only the low horizontal bits are kept, so Start reads as left and End as right, as
            // on Android in a left-to-right layout. This stub does not resolve them for a
            // right-to-left layout.
            var side = gravity & 7;
            return Children.FirstOrDefault(c => Side(c) == side);
        }

        /// <summary>3 for a left/start drawer, 5 for a right/end one, 0 for content.</summary>
        private static int Side(View child)
        {
            var g = child.LayoutGravity?.ToLowerInvariant() ?? "";
            if (g.Contains("left") || g.Contains("start")) return 3;
            if (g.Contains("right") || g.Contains("end")) return 5;
            return 0;
        }

        internal override bool IsChildShown(View child) => Side(child) == 0 || _open.Contains(child);
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }

        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A group's visibility reaches the views it names, as at layout on the platform.</summary>
        public override void AddView(View child, int index, LayoutParams @params)
        {
            base.AddView(child, index, @params);
            foreach (var group in Children.OfType<Group>()) group.ApplyToReferenced();
        }
    }

    /// <summary>Shows or hides the views named in app:constraint_referenced_ids together.</summary>
    public class Group : View
    {
        private string[] _referenced = Array.Empty<string>();

        public Group(Context context) : base(context) { }

        public Group(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var ids = attrs?.GetAttributeValue(ResourceTable.AppNs.NamespaceName, "constraint_referenced_ids");
            if (ids != null) _referenced = ids.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        public override ViewStates Visibility
        {
            get => base.Visibility;
            set
            {
                base.Visibility = value;
                ApplyToReferenced();
            }
        }

        internal void ApplyToReferenced()
        {
            if (Parent is not ViewGroup parent) return;
            foreach (var name in _referenced)
            {
                var view = parent.FindViewById(ResourceTable.GetId("id", name));
                if (view != null && view != this) view.Visibility = base.Visibility;
            }
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }

        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The colour last set as the card's background.</summary>
        internal int CardBackgroundColor { get; private set; }

        public void SetCardBackgroundColor(int color) => CardBackgroundColor = color;
    }
}
