// A plain stand-in of the Android platform for running the app on .NET: Activity and its
// lifecycle. The activity stack starts activities on the main loop, runs OnCreate (then the
// layout fragments' OnActivityCreated), OnStart, OnResume, and pauses/stops the one below.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        private LayoutInflater _inflater;
        private AndroidX.Fragment.App.FragmentManager _fragments;

        public Activity() { Window = new Window(this); }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : this() { }

        public Intent Intent { get; set; }

        public Window Window { get; }

        public LayoutInflater LayoutInflater => _inflater ??= new LayoutInflater(this);

        public MenuInflater MenuInflater => new MenuInflater(this);

        /// <summary>The view that last asked for focus (an EditText being typed into), if any.</summary>
        public View CurrentFocus => View.Focused is View v && v.GetActivity() == this ? v : null;

        internal bool IsFinishing { get; private set; }

        internal bool IsDestroyed { get; private set; }

        internal bool IsResumed { get; private set; }

        /// <summary>The fragments of this activity (AppCompat's SupportFragmentManager).</summary>
        internal AndroidX.Fragment.App.FragmentManager Fragments => _fragments ??= new AndroidX.Fragment.App.FragmentManager(this);

        /// <summary>
        /// This stub always returns true and changes nothing. On Android, requesting a feature
        /// after the content has been set throws.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public void SetProgressBarVisibility(bool visible) { }

        public virtual void SetContentView(int layoutResId)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResId, Window.Content, true);
        }

        public virtual void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public View FindViewById(int id) => Window.Content.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.Content.FindViewById<T>(id);

        /// <summary>Runs the action now on the main thread, else queues it there.</summary>
        public void RunOnUiThread(Action action) => Looper.MainLooper.RunOrPost(action);

        /// <summary>Finishes the activity on the main loop; the one below it comes back.</summary>
        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Looper.MainLooper.Post(() => ActivityStack.Finish(this));
        }

        /// <summary>Finishes this activity and every activity below it.</summary>
        public void FinishAffinity()
        {
            // This stub finishes every other started activity, whatever its affinity or place in
            // the stack. Android finishes only the activities below this one in its task that
            // share its affinity.
            foreach (var a in ActivityStack.All.Where(a => a != this)) a.Finish();
            Finish();
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        internal void PerformCreate()
        {
            OnCreate(null);
            Fragments.MoveActivityTo(AndroidX.Fragment.App.FragmentManager.State.ActivityCreated);
        }

        internal void PerformStart(bool restart)
        {
            if (restart) OnRestart();
            OnStart();
            Fragments.MoveActivityTo(AndroidX.Fragment.App.FragmentManager.State.Started);
        }

        internal void PerformResume()
        {
            OnResume();
            IsResumed = true;
            Fragments.MoveActivityTo(AndroidX.Fragment.App.FragmentManager.State.Resumed);
        }

        internal void PerformPause()
        {
            if (!IsResumed) return;
            IsResumed = false;
            Fragments.MoveActivityTo(AndroidX.Fragment.App.FragmentManager.State.Started);
            OnPause();
        }

        internal void PerformStop()
        {
            Fragments.MoveActivityTo(AndroidX.Fragment.App.FragmentManager.State.ActivityCreated);
            OnStop();
        }

        internal void PerformDestroy()
        {
            Fragments.MoveActivityTo(AndroidX.Fragment.App.FragmentManager.State.None);
            OnDestroy();
            IsDestroyed = true;
            foreach (var dialog in Dialog.Open.Where(d => d.Context == this).ToList()) dialog.Dismiss();
        }
    }

    /// <summary>The started activities, last = current. Runs their lifecycles.</summary>
    internal static class ActivityStack
    {
        private static readonly List<Activity> Stack = new List<Activity>();

        public static Activity Current => Stack.LastOrDefault();

        public static IReadOnlyList<Activity> All => Stack.ToList();

        /// <summary>Intents that named no activity class (a browser link, a mail chooser).</summary>
        public static readonly List<Intent> External = new List<Intent>();

        public static void Start(Intent intent)
        {
            Looper.MainLooper.Post(() => StartNow(intent));
        }

        public static Activity StartNow(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                // In this stub an intent that names no activity class is recorded and logged
                // instead of resolved. Android would start a matching app or throw
                // ActivityNotFoundException.
                External.Add(intent);
                Android.Util.Log.Info("ActivityManager", "START " + intent);
                return null;
            }
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            var previous = Current;
            previous?.PerformPause();
            Stack.Add(activity);
            activity.PerformCreate();
            activity.PerformStart(false);
            activity.PerformResume();
            previous?.PerformStop();
            return activity;
        }

        public static void Finish(Activity activity)
        {
            if (!Stack.Contains(activity) || activity.IsDestroyed) return;
            var wasCurrent = activity == Current;
            if (wasCurrent) activity.PerformPause();
            Stack.Remove(activity);
            if (wasCurrent && Current != null)
            {
                Current.PerformStart(true);
                Current.PerformResume();
            }
            if (wasCurrent) activity.PerformStop();
            activity.PerformDestroy();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    public class Application : ContextWrapper
    {
        private static Application _default;

        public Application() { }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>The running application (a plain one until the host creates the app's own).</summary>
        public static Context Context
        {
            get => Current ?? (_default ??= new Application());
        }

        internal static Application Current { get; set; }

        public virtual void OnCreate() { }
    }
}
