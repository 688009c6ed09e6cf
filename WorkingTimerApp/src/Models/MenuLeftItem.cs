/*
 * Menu entry holding icon and text resource ids and the action run when it is clicked; deriving
 * from Java.Lang.Object lets Android APIs hold it.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;
using WorkingTimer.App.Adapters;
using Object = Java.Lang.Object;

namespace WorkingTimer.App.Models
{
    public class MenuLeftItem : Java.Lang.Object
    {
        public int IconRes { get; set; }
        public int TextRes { get; set; }
        public Action Click { get; set; }

        public MenuLeftItem(int iconRes, int textRes, Action callback)
        {
            IconRes = iconRes;
            TextRes = textRes;
            Click = callback;
        }
    }
}
