// A plain stand-in of the Android platform for running the app on .NET: adapters and the views
// that show them. Setting an adapter, or NotifyDataSetChanged, builds the rows with GetView and
// adds them as children. A spinner shows its selected row (a tap opens a drop-down dialog of
// all rows); a selection change raises ItemSelected on the main loop (as the platform does after
// layout), once per change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract class BaseAdapter : Java.Lang.Object
    {
        private readonly List<Action> _observers = new List<Action>();

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            foreach (var observer in _observers.ToArray()) observer();
        }

        internal void RegisterObserver(Action observer) => _observers.Add(observer);

        internal void UnregisterObserver(Action observer) => _observers.Remove(observer);
    }

    /// <summary>Shows each item's ToString in a text view of the given layout.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly List<object> _items;

        public ArrayAdapter(Context context, int resource, IList objects)
        {
            _context = context;
            _resource = resource;
            _items = objects.Cast<object>().ToList();
        }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
            new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));

        public override int Count => _items.Count;

        public override Java.Lang.Object GetItem(int position) =>
            position >= 0 && position < _items.Count ? Java.Lang.Object.Wrap(_items[position]) : null;

        public override long GetItemId(int position) => position;

        /// <summary>
        /// The resource is ignored in this stub, and the spinner's drop-down builds its rows with
        /// GetView. The platform inflates this layout for drop-down rows instead.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false);
            var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1)
                ?? throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            // A null item shows the text "null" in this stub. The platform calls ToString on the
            // item, so a null item throws there.
            text.Text = _items[position]?.ToString() ?? "null";
            return view;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected const int InvalidPosition = -1;

        private BaseAdapter _adapter;

        protected AdapterView(Context context) : base(context) { }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public BaseAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.UnregisterObserver(OnDataChanged);
                _adapter = value;
                _adapter?.RegisterObserver(OnDataChanged);
                OnDataChanged();
            }
        }

        public Java.Lang.Object GetItemAtPosition(int position) => _adapter?.GetItem(position);

        /// <summary>Builds the rows again from the adapter.</summary>
        internal abstract void OnDataChanged();
    }

    public abstract class AbsListView : AdapterView
    {
        private IOnScrollListener _onScroll;

        protected AbsListView(Context context) : base(context) { }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnScrollListener : IJavaObject
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
            void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
        }

        /// <summary>Every row is laid out, so the first one is the first visible.</summary>
        public int FirstVisiblePosition => 0;

        public void SetOnScrollListener(IOnScrollListener l) => _onScroll = l;

        /// <summary>
        /// Every row is built at once and no convertView is ever reused. The platform builds and
        /// recycles only the rows that are on screen.
        /// </summary>
        internal override void OnDataChanged()
        {
            RemoveAllViews();
            var adapter = Adapter;
            if (adapter == null) return;
            for (var i = 0; i < adapter.Count; i++)
            {
                var row = adapter.GetView(i, null, this);
                if (row == null) continue;
                if (row.Parent is ViewGroup parent) parent.RemoveView(row);
                AddView(row);
            }
        }
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2,
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>Shows the selected row; SelectedItem is the adapter's item at the selection.</summary>
    public class Spinner : AdapterView
    {
        private int _selected = InvalidPosition;
        private int _notified = InvalidPosition;
        private bool _notifyPosted;

        public Spinner(Context context) : base(context) { Clickable = true; }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int SelectedItemPosition => _selected;

        public Java.Lang.Object SelectedItem => _selected == InvalidPosition ? null : Adapter?.GetItem(_selected);

        public void SetSelection(int position) => Select(position);

        /// <summary>A tap opens the drop-down: a dialog of the adapter's rows; tapping one selects it.</summary>
        public override bool PerformClick()
        {
            if (base.PerformClick() || Adapter == null || Adapter.Count == 0) return true;
            var dropDown = new Android.App.Dialog(Context);
            var rows = new LinearLayout(Context);
            for (var i = 0; i < Adapter.Count; i++)
            {
                var position = i;
                var row = Adapter.GetView(i, null, rows);
                row.Click += (_, _) =>
                {
                    Select(position);
                    dropDown.Dismiss();
                };
                rows.AddView(row);
            }
            dropDown.SetContentView(rows);
            dropDown.Show();
            return true;
        }

        internal override void OnDataChanged()
        {
            var count = Adapter?.Count ?? 0;
            if (count == 0) _selected = InvalidPosition;
            else if (_selected == InvalidPosition || _selected >= count) _selected = 0;
            ShowSelected();
        }

        private void Select(int position)
        {
            var count = Adapter?.Count ?? 0;
            if (position < 0 || position >= count) return;
            _selected = position;
            ShowSelected();
        }

        private void ShowSelected()
        {
            RemoveAllViews();
            if (_selected != InvalidPosition)
            {
                var row = Adapter.GetView(_selected, null, this);
                if (row != null)
                {
                    if (row.Parent is ViewGroup parent) parent.RemoveView(row);
                    AddView(row);
                }
            }
            if (_selected != _notified && !_notifyPosted)
            {
                _notifyPosted = true;
                Looper.MainLooper.Post(NotifySelection);
            }
        }

        private void NotifySelection()
        {
            _notifyPosted = false;
            if (_selected == _notified) return;
            _notified = _selected;
            // A selection that becomes empty raises nothing here. The platform reports that case
            // to the listener as nothing selected.
            if (_selected != InvalidPosition)
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), _selected, Adapter?.GetItemId(_selected) ?? _selected));
        }
    }
}
