/*
 * Java-object item pairing a display name with a typed payload. Its ToString returns Name, so
 * views that render items by their string form show the name.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Object = Java.Lang.Object;

namespace WorkingTimer.App.Models
{
    public class SpinnerItem<T>
        : Object
    {
        public string Name { get; set; }
        public T Data { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
