// A plain stand-in of the Android platform for running the app on .NET: Context and
// ContextWrapper. One class carries what the app asks of a context: resources, strings,
// preferences, system services, starting activities, broadcasts and receivers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string WindowService = "window";
        public const string LayoutInflaterService = "layout_inflater";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Owner)> Receivers =
            new List<(BroadcastReceiver, IntentFilter, Context)>();

        public virtual Resources Resources => Resources.Instance;

        public virtual AssetManager Assets => AssetManager.Instance;

        public virtual Context ApplicationContext => Application.Context;

        public virtual string PackageName => Application.Context?.GetType().Namespace?.ToLowerInvariant() ?? "app";

        public virtual PackageManager PackageManager => PackageManager.Instance;

        /// <summary>The app's private files, under the host's data folder.</summary>
        public virtual Java.IO.File FilesDir => new Java.IO.File(Path.Combine(StandInHost.DataFolderPath, "files"));

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => LayoutInflater.From(this),
            InputMethodService => new InputMethodManager(),
            ConnectivityService => new ConnectivityManager(),
            WindowService => new WindowManager(),
            _ => null,
        };

        /// <summary>Starts the activity the intent names (on the main loop); other intents are logged and kept for the host.</summary>
        public virtual void StartActivity(Intent intent) => ActivityStack.Start(intent);

        /// <summary>
        /// Delivers the intent, on the main loop, to each receiver whose filter has its action, and
        /// to a new instance of each receiver class the app declares for it ([BroadcastReceiver]
        /// with [IntentFilter], as in the manifest).
        /// </summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Owner)> targets;
            lock (Receivers) targets = Receivers.Where(r => r.Filter.Matches(intent)).ToList();
            foreach (var target in targets)
                Android.OS.Looper.MainLooper.Post(() => target.Receiver.OnReceive(target.Owner, intent));
            var declared = Application.Context.GetType().Assembly.GetTypes()
                .Where(t => t.IsDefined(typeof(BroadcastReceiverAttribute), false)
                            && t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in declared)
                Android.OS.Looper.MainLooper.Post(() => ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent));
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers) Receivers.Add((receiver, filter, this));
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers) Receivers.RemoveAll(r => r.Receiver == receiver);
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public class ContextWrapper : Context
    {
    }
}
