// A plain stand-in of the Android platform for running the app on .NET: touch events, gravity,
// the property animator (which lands on its end values at once), the tree observer's listener
// type, and menus read from the app's menu/*.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action) { Action = action; }

        public MotionEventActions Action { get; }

        /// <summary>A touch event of the given kind (for a host that taps views).</summary>
        public static MotionEvent Obtain(MotionEventActions action) => new MotionEvent(action);
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnGlobalLayoutListener : IJavaObject
        {
            void OnGlobalLayout();
        }
    }

    /// <summary>Animates a view's properties; in the stand-in the view takes the end values when Start runs.</summary>
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;
        private readonly List<Action<View>> _changes = new List<Action<View>>();

        internal ViewPropertyAnimator(View view) { _view = view; }

        public ViewPropertyAnimator Rotation(float value) { _changes.Add(v => v.Rotation = value); return this; }
        public ViewPropertyAnimator TranslationY(float value) { _changes.Add(v => v.TranslationY = value); return this; }
        /// <summary>
        /// WithLayer, SetDuration and SetInterpolator only return the animator here, while Android
        /// uses the duration and interpolator to move the view over time.
        /// </summary>
        public ViewPropertyAnimator WithLayer() => this;
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetInterpolator(Android.Animation.ITimeInterpolator interpolator) => this;

        public void Start()
        {
            foreach (var change in _changes) change(_view);
            _changes.Clear();
        }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem GetItem(int index);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsChecked { get; }
        IMenuItem SetChecked(bool @checked);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();

        /// <summary>Told when an item's checked state changes (a bottom navigation redraws).</summary>
        internal Action<MenuItem> Changed;

        internal IReadOnlyList<MenuItem> Items => _items;

        /// <summary>
        /// The group id and order are ignored, so items stay in the order they were added, while
        /// Android places each item by its order value.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(this, itemId, title);
            _items.Add(item);
            return item;
        }

        public IMenuItem GetItem(int index) => _items[index];
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Menu _menu;
        private bool _checked;

        public MenuItem(Menu menu, int itemId, string title)
        {
            _menu = menu;
            ItemId = itemId;
            Title = title;
        }

        public int ItemId { get; }

        public string Title { get; }

        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);

        public bool IsChecked => _checked;

        public IMenuItem SetChecked(bool @checked)
        {
            _checked = @checked;
            _menu.Changed?.Invoke(this);
            return this;
        }

        public override string ToString() => Title;
    }

    /// <summary>Reads menu/*.xml: each &lt;item android:id android:title&gt; becomes an item.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        public MenuInflater(Context context) { _context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var doc = ResourceTable.LoadXml(menuRes, "menu");
            // Only id, title and checked are read. Descendants also finds items nested in a
            // submenu and adds them flat to this menu, while Android builds a submenu for them.
            foreach (var item in doc.Root.Descendants("item"))
            {
                var id = ResourceTable.ResolveReference((string)item.Attribute(ResourceTable.AndroidNs + "id"));
                var title = (string)item.Attribute(ResourceTable.AndroidNs + "title") ?? "";
                title = title.StartsWith("@") ? _context.GetString(ResourceTable.ResolveReference(title)) : ResourceTable.ResolveText(title);
                var added = menu.Add(0, id, 0, title);
                if ((string)item.Attribute(ResourceTable.AndroidNs + "checked") == "true") added.SetChecked(true);
            }
        }
    }
}
