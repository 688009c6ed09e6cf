// A plain stand-in of the Android platform for running the app on .NET: fragments. A fragment
// follows its activity: created (OnCreate, OnCreateView), then
// OnActivityCreated after the activity's OnCreate, OnStart, OnResume; and back down through
// OnPause, OnStop, OnDestroyView, OnDestroy. A DialogFragment makes its dialog with
// OnCreateDialog, puts the OnCreateView view in it and shows it in OnStart.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        internal FragmentManager.State CurrentState = FragmentManager.State.None;
        internal ViewGroup Container;

        public Fragment() { }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }

        public FragmentActivity Activity => Manager?.Host as FragmentActivity;

        public Context Context => Manager?.Host;

        public Resources Resources => (Context ?? Android.App.Application.Context).Resources;

        public View View { get; private set; }

        internal int Id { get; set; }

        internal string Tag { get; set; }

        public Bundle Arguments { get; set; }

        /// <summary>Kept only: nothing here recreates a fragment.</summary>
        public bool RetainInstance { get; set; }

        public FragmentManager FragmentManager => Manager;

        internal FragmentManager Manager { get; set; }

        public bool IsDetached { get; private set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }

        /// <summary>
        /// Registers for a result; launching GetContent answers at once on the main loop with no
        /// content chosen (a null Uri).
        /// </summary>
        public AndroidX.Activity.Result.ActivityResultLauncher RegisterForActivityResult(
            AndroidX.Activity.Result.Contract.ActivityResultContract contract, AndroidX.Activity.Result.IActivityResultCallback callback) =>
            new AndroidX.Activity.Result.ActivityResultLauncher(contract, callback);

        /// <summary>OnCreate.</summary>
        internal void PerformCreate()
        {
            IsDetached = false;
            OnCreate(null);
            CurrentState = FragmentManager.State.Created;
        }

        /// <summary>OnCreateView; the view takes the fragment's id when it has none.</summary>
        internal virtual View PerformCreateView(ViewGroup container)
        {
            var view = OnCreateView(LayoutInflater.From(Context), container, null);
            View = view;
            if (view != null && view.Id == View.NoId && Id != 0 && Id != View.NoId) view.Id = Id;
            return view;
        }

        /// <summary>Moves the fragment up or down its lifecycle to the target state.</summary>
        internal void MoveTo(FragmentManager.State target)
        {
            while (CurrentState < target)
            {
                switch (CurrentState)
                {
                    case FragmentManager.State.None:
                        PerformCreate();
                        if (View == null) AttachView(PerformCreateView(Container));
                        break;
                    case FragmentManager.State.Created:
                        OnActivityCreated(null);
                        CurrentState = FragmentManager.State.ActivityCreated;
                        break;
                    case FragmentManager.State.ActivityCreated:
                        OnStart();
                        CurrentState = FragmentManager.State.Started;
                        break;
                    case FragmentManager.State.Started:
                        OnResume();
                        CurrentState = FragmentManager.State.Resumed;
                        break;
                }
            }
            while (CurrentState > target)
            {
                switch (CurrentState)
                {
                    case FragmentManager.State.Resumed:
                        OnPause();
                        CurrentState = FragmentManager.State.Started;
                        break;
                    case FragmentManager.State.Started:
                        OnStop();
                        CurrentState = FragmentManager.State.ActivityCreated;
                        break;
                    default:
                        if (View != null)
                        {
                            OnDestroyView();
                            if (View.Parent is ViewGroup parent) parent.RemoveView(View);
                            View = null;
                        }
                        OnDestroy();
                        IsDetached = true;
                        CurrentState = FragmentManager.State.None;
                        break;
                }
            }
        }

        /// <summary>Puts a fragment's new view in its container (a dialog fragment keeps it in its dialog).</summary>
        internal virtual void AttachView(View view)
        {
            if (view != null && Container != null && view.Parent == null) Container.AddView(view);
        }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }

        /// <summary>Adds the fragment (on the main loop, as a committed transaction is): its dialog shows.</summary>
        public void Show(FragmentManager manager, string tag) =>
            Android.OS.Looper.MainLooper.Post(() => manager.Add(this, tag));

        /// <summary>Dismisses the dialog and removes the fragment.</summary>
        public virtual void Dismiss() => DismissInternal();

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public virtual void OnCancel(IDialogInterface dialog) { }

        public override void OnStart()
        {
            base.OnStart();
            Dialog?.Show();
        }

        internal override View PerformCreateView(ViewGroup container)
        {
            Dialog = OnCreateDialog(null);
            if (Dialog != null)
            {
                Dialog.CancelEvent += (_, _) => OnCancel(Dialog);
                Dialog.DismissEvent += (_, _) =>
                {
                    DismissInternal();
                };
            }
            return base.PerformCreateView(null);
        }

        internal override void AttachView(View view)
        {
            if (view != null && Dialog != null) Dialog.SetContentView(view);
        }

        private bool _dismissing;

        private void DismissInternal()
        {
            if (_dismissing) return;
            _dismissing = true;
            try
            {
                Dialog?.Dismiss();
                Manager?.Remove(this);
            }
            finally
            {
                _dismissing = false;
            }
        }
    }

    /// <summary>A replace of a container's fragment, done on the main loop once committed.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private Action _work;

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _work += () => _manager.Replace(containerViewId, fragment);
            return this;
        }

        public int Commit()
        {
            Android.OS.Looper.MainLooper.Post(_work);
            return 0;
        }
    }

    /// <summary>An activity's fragments (layout ones by id, shown dialogs by tag).</summary>
    public class FragmentManager : Java.Lang.Object
    {
        internal enum State
        {
            None = 0,
            Created = 1,
            ActivityCreated = 2,
            Started = 3,
            Resumed = 4,
        }

        private readonly List<Fragment> _fragments = new List<Fragment>();
        private State _hostState = State.Created;

        internal FragmentManager(Android.App.Activity host) { Host = host; }

        internal Android.App.Activity Host { get; }

        public Fragment FindFragmentById(int id) => _fragments.LastOrDefault(f => f.Id == id);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>The fragments in the container view go; the new one's view takes their place.</summary>
        internal void Replace(int containerViewId, Fragment fragment)
        {
            var container = Host.FindViewById<ViewGroup>(containerViewId);
            foreach (var old in _fragments.Where(f => f.Container == container).ToList()) Remove(old);
            fragment.Manager = this;
            fragment.Container = container;
            _fragments.Add(fragment);
            fragment.MoveTo(_hostState);
        }

        /// <summary>A &lt;fragment&gt; of a layout: created and its view put at that place, now.</summary>
        internal void AddFromLayout(Fragment fragment, int id, string tag, ViewGroup parent)
        {
            fragment.Id = id;
            fragment.Tag = tag;
            fragment.Manager = this;
            fragment.Container = parent;
            _fragments.Add(fragment);
            fragment.PerformCreate();
            var view = fragment.PerformCreateView(parent);
            if (view != null)
            {
                view.LayoutParameters ??= parent.LayoutParamsForChild();
                parent.AddView(view);
            }
            fragment.MoveTo(_hostState);
        }

        internal void Add(Fragment fragment, string tag)
        {
            if (_fragments.Contains(fragment)) return;
            fragment.Tag = tag;
            fragment.Manager = this;
            _fragments.Add(fragment);
            fragment.MoveTo(_hostState);
        }

        internal void Remove(Fragment fragment)
        {
            if (!_fragments.Remove(fragment)) return;
            fragment.MoveTo(State.None);
            fragment.Manager = null;
        }

        /// <summary>The activity reached a state: every fragment follows it.</summary>
        internal void MoveActivityTo(State state)
        {
            _hostState = state;
            foreach (var fragment in _fragments.ToList()) fragment.MoveTo(state);
        }
    }

    public class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        public FragmentActivity() { }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentManager SupportFragmentManager => Fragments;
    }
}
