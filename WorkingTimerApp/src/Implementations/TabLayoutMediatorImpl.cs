/*
 * Wraps a delegate as the TabLayoutMediator tab configuration strategy, so each OnConfigureTab
 * call passes its tab and position straight to the supplied action.
 */
using System;
using Android.Content;
using Google.Android.Material.Tabs;

namespace WorkingTimer.App.Implementations
{
    public class TabLayoutMediatorImpl : Java.Lang.Object, TabLayoutMediator.ITabConfigurationStrategy
    {
        private readonly Action<TabLayout.Tab, int> onConfigure;

        public TabLayoutMediatorImpl(Action<TabLayout.Tab, int> onConfigure)
        {
            this.onConfigure = onConfigure;
        }

        public void OnConfigureTab(TabLayout.Tab tab, int pos)
        {
            onConfigure(tab, pos);
        }
    }
}
