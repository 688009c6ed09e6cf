/*
 * Shows a long toast, not a dialog, built from either a message or a string resource id. Blank
 * text or an id of zero shows nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace WorkingTimer.AndroidCommon
{
    public class SpecterDialog
    {
        public static void ShowDialog(Activity activity, string message)
        {
            if (String.IsNullOrWhiteSpace(message))
                return;

            Toast.MakeText(activity, message, ToastLength.Long).Show();
        }

        public static void ShowDialog(Activity activity, int resId)
        {
            // Zero is never a valid Android resource id, so it stands for "no message".
            if (resId == 0)
                return;

            Toast.MakeText(activity, resId, ToastLength.Long).Show();
        }
    }
}
