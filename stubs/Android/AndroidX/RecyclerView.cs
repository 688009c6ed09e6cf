// A plain stand-in of the Android platform for running the app on .NET: RecyclerView and
// ViewPager2. Setting an adapter or notifying it makes a view holder per item (OnCreateViewHolder,
// kept for its position afterwards) and binds it (OnBindViewHolder); the item views become
// the children. A ViewPager2 shows only its current item.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int Vertical = 1;

        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private Adapter _adapter;

        public RecyclerView(Context context) : base(context) { }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Observers.Remove(Rebuild);
            _adapter = adapter;
            _adapter?.Observers.Add(Rebuild);
            Rebuild();
        }

        /// <summary>
        /// The layout manager is ignored in this stub, so its orientation has no effect. On
        /// Android, a RecyclerView with no layout manager lays out no items.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) { }

        private void Rebuild() => Rows.Build(this, _adapter, _holders);

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<Action> Observers = new List<Action>();

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged()
            {
                foreach (var observer in Observers.ToArray()) observer();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));
            }

            public View ItemView { get; }
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        /// <summary>Makes and binds the holders of an adapter's items into a host view.</summary>
        internal static class Rows
        {
            public static void Build(ViewGroup host, Adapter adapter, List<ViewHolder> holders)
            {
                var count = adapter?.ItemCount ?? 0;
                var next = new List<ViewHolder>();
                for (var i = 0; i < count; i++)
                {
                    // Android makes holders only for the items on screen and recycles them. This
                    // stub keeps one holder for every item, reuses holders by position, and always
                    // asks for view type 0.
                    var holder = i < holders.Count ? holders[i] : adapter.OnCreateViewHolder(host, 0);
                    adapter.OnBindViewHolder(holder, i);
                    next.Add(holder);
                }
                holders.Clear();
                holders.AddRange(next);
                host.RemoveAllViews();
                foreach (var holder in next)
                {
                    if (holder.ItemView.Parent is ViewGroup parent) parent.RemoveView(holder.ItemView);
                    host.AddView(holder.ItemView);
                }
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = RecyclerView.Vertical;

        /// <summary>
        /// This stub drops the orientation and reverseLayout arguments, so the list never lays out
        /// horizontally or in reverse.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }
    }
}

namespace AndroidX.ViewPager2.Widget
{
    using AndroidX.RecyclerView.Widget;

    public class ViewPager2 : ViewGroup
    {
        private readonly List<RecyclerView.ViewHolder> _holders = new List<RecyclerView.ViewHolder>();
        private readonly List<OnPageChangeCallback> _callbacks = new List<OnPageChangeCallback>();
        private RecyclerView.Adapter _adapter;
        private int _current;

        public ViewPager2(Context context) : base(context) { }

        public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
            public virtual void OnPageSelected(int position) { }
            public virtual void OnPageScrollStateChanged(int state) { }
        }

        public bool UserInputEnabled { get; set; } = true;

        public RecyclerView.Adapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.Observers.Remove(Rebuild);
                _adapter = value;
                _adapter?.Observers.Add(Rebuild);
                _current = 0;
                Rebuild();
            }
        }

        public int CurrentItem
        {
            get => _current;
            set => SetCurrentItem(value, true);
        }

        /// <summary>Moves to the item: the callbacks hear it selected, then settled.</summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            var count = _adapter?.ItemCount ?? 0;
            if (count == 0) return;
            item = Math.Max(0, Math.Min(item, count - 1));
            if (item == _current) return;
            _current = item;
            foreach (var callback in _callbacks.ToArray()) callback.OnPageSelected(item);
            foreach (var callback in _callbacks.ToArray()) callback.OnPageScrolled(item, 0f, 0);
            foreach (var callback in _callbacks.ToArray()) callback.OnPageScrollStateChanged(0);
        }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => _callbacks.Add(callback);

        internal override bool IsChildShown(View child) => IndexOfChild(child) == _current;

        private void Rebuild() => RecyclerView.Rows.Build(this, _adapter, _holders);
    }
}
