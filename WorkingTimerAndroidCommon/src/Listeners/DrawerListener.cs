/*
 * Routes DrawerLayout open, close, slide and state-change events to delegates. The parameterless
 * constructor leaves all four unset, and any unset delegate turns its event into a no-op.
 */
using Android.Runtime;
using AndroidX.DrawerLayout.Widget;
using Android.Views;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class DrawerListener : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        private Action<View> _onClose;
        private Action<View> _onOpened;
        private Action<View, float> _onSlide;
        private Action<int> _onStateChanged;

        public DrawerListener()
        {
        }
        
        public DrawerListener(Action<View> onClose, Action<View> onOpened, Action<View, float> onSlide, Action<int> onStateChanged) : this()
        {
            _onClose = onClose;
            _onOpened = onOpened;
            _onSlide = onSlide;
            _onStateChanged = onStateChanged;
        }
        public void OnDrawerClosed(View drawerView)
        {
            _onClose?.Invoke(drawerView);
        }

        public void OnDrawerOpened(View drawerView)
        {
            _onOpened?.Invoke(drawerView);
        }

        public void OnDrawerSlide(View drawerView, float slideOffset)
        {
            // slideOffset runs from 0 with the drawer closed to 1 with it fully open.
            _onSlide?.Invoke(drawerView, slideOffset);
        }

        public void OnDrawerStateChanged(int newState)
        {
            // newState is one of DrawerLayout's idle, dragging or settling state values.
            _onStateChanged?.Invoke(newState);
        }
    }
}
