// A plain stand-in of the Android platform for running the app on .NET: the small entry a host
// program uses to play the system. It creates the app's Application class and the launcher
// activity, pumps the main loop, and shows what is on screen (views, dialogs, toasts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class StandInHost
    {
        private static readonly List<Exception> ErrorList = new List<Exception>();
        private static string _dataFolder;

        /// <summary>
        /// The app's resources (layout/, values/, menu/ …). Null means the environment variable
        /// ANDROID_STANDIN_RESOURCES, else the folder "Resources" beside the program.
        /// </summary>
        public static string ResourcesFolder { get; set; }

        /// <summary>
        /// The app's data folder (shared_prefs/, files/, external/). Null means the environment
        /// variable ANDROID_STANDIN_DATA, else the folder "appdata" beside the program.
        /// </summary>
        public static string DataFolder
        {
            get => _dataFolder;
            set
            {
                _dataFolder = value;
                SharedPreferences.Reset();
            }
        }

        internal static string DataFolderPath =>
            _dataFolder ?? System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_DATA")
            ?? Path.Combine(AppContext.BaseDirectory, "appdata");

        /// <summary>
        /// Makes the calling thread the main thread, creates the application (its OnCreate runs)
        /// and starts the launcher activity: the given one, else the one marked
        /// [Activity(MainLauncher = true)] in the application's assembly. Returns that activity.
        /// </summary>
        public static Activity Start(Type applicationType, Type launcherActivity = null)
        {
            Looper.MainLooper.Adopt();
            var app = (Application)CreateApplication(applicationType);
            Application.Current = app;
            app.OnCreate();
            launcherActivity ??= applicationType.Assembly.GetTypes()
                .FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no activity has MainLauncher = true");
            return ActivityStack.StartNow(new Intent(app, launcherActivity));
        }

        private static object CreateApplication(Type type)
        {
            var plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (plain != null) return plain.Invoke(null);
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
        }

        /// <summary>
        /// Runs posted work on the calling (main) thread until none has been due for quietMillis,
        /// or maxMillis have passed. Returns how many items ran.
        /// </summary>
        public static int RunUntilIdle(int quietMillis = 200, int maxMillis = 30000) =>
            Looper.MainLooper.RunUntilIdle(quietMillis, maxMillis);

        /// <summary>Runs posted work until Stop is called or the token is cancelled.</summary>
        public static void Run(CancellationToken token = default) => Looper.MainLooper.Loop(token);

        /// <summary>Ends Run (callable from any thread).</summary>
        public static void Stop() => Looper.MainLooper.Quit();

        /// <summary>Queues an action onto the main thread (for a host that reads input elsewhere).</summary>
        public static void Post(Action action) => Looper.MainLooper.Post(action);

        /// <summary>Permissions the app does not hold until it requests them (every other one is granted).</summary>
        public static readonly HashSet<string> UngrantedPermissions = new HashSet<string>();

        /// <summary>The activity on top, or null when every activity has finished.</summary>
        public static Activity CurrentActivity => ActivityStack.Current;

        /// <summary>The dialogs showing now, oldest first.</summary>
        public static IReadOnlyList<Dialog> OpenDialogs => Dialog.Open.ToList();

        /// <summary>The text of every toast shown so far, oldest first.</summary>
        public static IReadOnlyList<string> Toasts => Toast.Shown.ToList();

        /// <summary>Intents that named no activity class (links, mail choosers), oldest first.</summary>
        public static IReadOnlyList<Intent> ExternalIntents => ActivityStack.External.ToList();

        /// <summary>Exceptions thrown by posted work (each is also written to standard error).</summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (ErrorList) return ErrorList.ToList(); }
        }

        /// <summary>The root of what the current activity (or the top dialog, if one shows) displays.</summary>
        public static View ScreenRoot =>
            Dialog.Open.LastOrDefault()?.Window.DecorView ?? CurrentActivity?.Window.DecorView;

        /// <summary>
        /// The views a person sees under root, depth first, each with its depth: visible views
        /// whose parents are visible; a pager shows only its current page, a drawer layout only
        /// its open drawers.
        /// </summary>
        public static IReadOnlyList<(View View, int Depth)> VisibleViews(View root)
        {
            var list = new List<(View, int)>();
            void Walk(View v, int depth)
            {
                if (v == null || v.Visibility != ViewStates.Visible) return;
                list.Add((v, depth));
                if (v is ViewGroup g)
                    foreach (var child in g.Children)
                        if (g.IsChildShown(child)) Walk(child, depth + 1);
            }
            Walk(root, 0);
            return list;
        }

        /// <summary>
        /// Taps a view as a finger does: Down then Up go through its touch listener, then its click;
        /// a Down that the view does not take goes on to its parent, as on the platform.
        /// </summary>
        public static void Tap(View view)
        {
            while (view != null && !view.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Down)))
                view = view.Parent as View;
            view?.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Up));
        }

        /// <summary>The resource name of an id ("bProfile", "text1"), or null.</summary>
        public static string IdName(int id) => id == View.NoId ? null : Android.Runtime.ResourceTable.NameOf(id);

        /// <summary>Presses back: the top dialog is cancelled if cancelable, else the activity's OnBackPressed runs.</summary>
        public static void Back()
        {
            var dialog = Dialog.Open.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.IsCancelable) dialog.Cancel();
                return;
            }
            CurrentActivity?.OnBackPressed();
        }

        internal static void ReportError(Exception ex)
        {
            lock (ErrorList) ErrorList.Add(ex);
            Console.Error.WriteLine("[android stand-in] unhandled on the main thread: " + ex);
        }
    }
}
