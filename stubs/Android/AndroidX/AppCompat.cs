// A plain stand-in of the Android platform for running the app on .NET: AppCompat (activity,
// alert dialog and its builder, button, spinner), ContextCompat/ActivityCompat, and the
// activity-result launcher.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    /// <summary>
    /// Adds nothing to FragmentActivity in this stub, whereas AndroidX's AppCompatActivity brings
    /// an action bar and its AppCompat delegate.
    /// </summary>
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity() { }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }

        public new class Builder : Java.Lang.Object
        {
            private readonly Android.App.AlertDialog.Builder _inner;
            private readonly Context _context;

            public Builder(Context context)
            {
                _context = context;
                _inner = new Android.App.AlertDialog.Builder(context);
            }

            public Builder SetTitle(string title) { _inner.SetTitle(title); return this; }
            public Builder SetTitle(int titleId) { _inner.SetTitle(titleId); return this; }
            public Builder SetMessage(string message) { _inner.SetMessage(message); return this; }
            public Builder SetMessage(int messageId) { _inner.SetMessage(messageId); return this; }
            public Builder SetIcon(int iconId) { _inner.SetIcon(iconId); return this; }
            public Builder SetCancelable(bool cancelable) { _inner.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _inner.SetPositiveButton(text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { _inner.SetPositiveButton(textId, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _inner.SetNegativeButton(text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { _inner.SetNegativeButton(textId, handler); return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                _inner.CopyTo(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context) { }

        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public AppCompatButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected AppCompatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatSpinner : Android.Widget.Spinner
    {
        public AppCompatSpinner(Context context) : base(context) { }

        public AppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Reads the color through Resources without a theme, unlike ContextCompat, which resolves
        /// it through the context's theme on newer API levels.
        /// </summary>
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);

        /// <summary>Granted, unless the host has listed the permission in StandInHost.UngrantedPermissions.</summary>
        public static Permission CheckSelfPermission(Context context, string permission) =>
            StandInHost.UngrantedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Grants all at once: OnRequestPermissionsResult runs on the main loop.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            foreach (var permission in permissions) StandInHost.UngrantedPermissions.Remove(permission);
            var results = new Permission[permissions.Length];
            Looper.MainLooper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}

namespace AndroidX.Core.View
{
    /// <summary>The app imports this namespace; it calls nothing in it.</summary>
    public static class ViewCompat { }
}

namespace AndroidX.Activity
{
    public class ComponentActivity : Android.App.Activity
    {
        public ComponentActivity() { }

        protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.Activity.Result
{
    public interface IActivityResultCallback : IJavaObject
    {
        void OnActivityResult(Java.Lang.Object result);
    }

    public class ActivityResultLauncher : Java.Lang.Object
    {
        /// <summary>
        /// Kept only: Launch reads neither the contract nor its input, unlike the real launcher,
        /// which builds its intent from the contract.
        /// </summary>
        private readonly Contract.ActivityResultContract _contract;
        private readonly IActivityResultCallback _callback;

        internal ActivityResultLauncher(Contract.ActivityResultContract contract, IActivityResultCallback callback)
        {
            _contract = contract;
            _callback = callback;
        }

        /// <summary>Nothing can be picked here: the callback hears "no result" (null) on the main loop.</summary>
        public void Launch(Java.Lang.Object input) =>
            Looper.MainLooper.Post(() => _callback.OnActivityResult(null));
    }
}

namespace AndroidX.Activity.Result.Contract
{
    /// <summary>
    /// Empty in this stub, whereas the real contract declares how to build the intent and how to
    /// parse the result.
    /// </summary>
    public abstract class ActivityResultContract : Java.Lang.Object { }

    public static class ActivityResultContracts
    {
        public class GetContent : ActivityResultContract { }
    }
}
