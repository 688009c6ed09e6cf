// A plain stand-in of the Android platform for running the app on .NET: the material bottom
// navigation (its menu from app:menu; each item is a tappable child view with the item's id),
// the floating action button, and tabs with their view-pager mediator.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : FrameLayout
    {
        private readonly Menu _menu = new Menu();
        private readonly LinearLayout _items;

        public BottomNavigationView(Context context) : this(context, null) { }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _items = new LinearLayout(context);
            AddView(_items);
            var menu = attrs?.GetAttributeValue(ResourceTable.AppNs.NamespaceName, "menu");
            if (menu != null && menu.StartsWith("@") && int.TryParse(menu.Substring(1), out var menuId))
            {
                new MenuInflater(context).Inflate(menuId, _menu);
                if (_menu.Items.Count > 0 && !_menu.Items.Any(i => i.IsChecked)) _menu.Items[0].SetChecked(true);
                foreach (var item in _menu.Items)
                {
                    var view = new TextView(context) { Id = item.ItemId, Text = item.Title };
                    view.Click += (_, _) => Select(item);
                    _items.AddView(view);
                }
            }
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public IMenu Menu => _menu;

        public int SelectedItemId
        {
            get => _menu.Items.FirstOrDefault(i => i.IsChecked)?.ItemId ?? 0;
            set
            {
                var item = _menu.Items.FirstOrDefault(i => i.ItemId == value);
                if (item != null) Select(item);
            }
        }

        /// <summary>As a tap does: the listener hears it, and the item is checked unless it declines.</summary>
        private void Select(MenuItem item)
        {
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            if (!args.Handled) return;
            foreach (var other in _menu.Items) other.SetChecked(other == item);
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>Tabs; child 0 is the strip (a LinearLayout) holding one view per tab.</summary>
    public class TabLayout : FrameLayout
    {
        private readonly List<Tab> _tabs = new List<Tab>();
        private readonly LinearLayout _strip;
        private Tab _selected;

        public TabLayout(Context context) : this(context, null) { }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _strip = new LinearLayout(context);
            AddView(_strip);
        }

        public class Tab : Java.Lang.Object
        {
            internal Tab(TabLayout parent)
            {
                Parent = parent;
                View = new TextView(parent.Context);
                View.Click += (_, _) => Select();
            }

            internal TabLayout Parent { get; }

            internal TextView View { get; }

            public int Position => Parent._tabs.IndexOf(this);

            public Tab SetText(string text)
            {
                View.Text = text;
                return this;
            }

            public void Select() => Parent.SelectTab(this);
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        internal Action<Tab> Selected;

        public int TabCount => _tabs.Count;

        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

        public Tab NewTab() => new Tab(this);

        /// <summary>The first tab added is selected.</summary>
        public void AddTab(Tab tab)
        {
            _tabs.Add(tab);
            _strip.AddView(tab.View);
            if (_selected == null) SelectTab(tab);
        }

        public void RemoveAllTabs()
        {
            _tabs.Clear();
            _strip.RemoveAllViews();
            _selected = null;
        }

        public void SelectTab(Tab tab)
        {
            // Selecting the tab that is already selected returns without raising any event in this
            // stub, whereas Material's TabLayout reports that selection to its listeners as a
            // reselection.
            if (tab == null || tab == _selected) return;
            _selected = tab;
            Selected?.Invoke(tab);
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }
    }

    /// <summary>Keeps a TabLayout and a ViewPager2 in step: one tab per page.</summary>
    public class TabLayoutMediator : Java.Lang.Object
    {
        private readonly TabLayout _tabs;
        private readonly AndroidX.ViewPager2.Widget.ViewPager2 _pager;
        private readonly ITabConfigurationStrategy _strategy;

        public interface ITabConfigurationStrategy : IJavaObject
        {
            void OnConfigureTab(TabLayout.Tab tab, int position);
        }

        public TabLayoutMediator(TabLayout tabLayout, AndroidX.ViewPager2.Widget.ViewPager2 viewPager, ITabConfigurationStrategy tabConfigurationStrategy)
        {
            _tabs = tabLayout;
            _pager = viewPager;
            _strategy = tabConfigurationStrategy;
        }

        public void Attach()
        {
            _tabs.RemoveAllTabs();
            // With no adapter, this stub builds no tabs, whereas Material's mediator throws an
            // IllegalStateException. Tabs are also built only once here, whereas Material's
            // mediator by default rebuilds them whenever the adapter's data changes.
            var count = _pager.Adapter?.ItemCount ?? 0;
            for (var i = 0; i < count; i++)
            {
                var tab = _tabs.NewTab();
                _strategy.OnConfigureTab(tab, i);
                _tabs.AddTab(tab);
            }
            _tabs.SelectTab(_tabs.GetTabAt(_pager.CurrentItem));
            _pager.RegisterOnPageChangeCallback(new PageCallback(_tabs));
            _tabs.Selected = tab => _pager.SetCurrentItem(tab.Position, true);
        }

        private sealed class PageCallback : AndroidX.ViewPager2.Widget.ViewPager2.OnPageChangeCallback
        {
            private readonly TabLayout _tabs;
            public PageCallback(TabLayout tabs) { _tabs = tabs; }
            public override void OnPageSelected(int position) => _tabs.SelectTab(_tabs.GetTabAt(position));
        }
    }
}
