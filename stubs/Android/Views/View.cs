// A plain stand-in of the Android platform for running the app on .NET: View. A view keeps its
// state (id, visibility, enabled, tag, background, size) and raises its events for real:
// PerformClick runs the click listener (Click += and SetOnClickListener share one slot, last set
// wins, as on the platform); a tap sends Down and Up through the touch listener first.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public class View : Java.Lang.Object, Drawable.ICallback
    {
        public const int NoId = -1;

        internal static View Focused;

        private IOnClickListener _onClick;
        private IOnTouchListener _onTouch;
        private ViewStates _visibility = ViewStates.Visible;
        private ViewPropertyAnimator _animator;

        public View(Context context) { Context = context; }

        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
            if (attrs != null) ApplyAttributes(attrs);
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs, defStyleAttr) { }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) { Context = Android.App.Application.Context; }

        public Context Context { get; }

        public virtual int Id { get; set; } = NoId;

        public IViewParent Parent { get; internal set; }

        internal View RootView => Parent is View p ? p.RootView : this;

        public Resources Resources => Context.Resources;

        public virtual ViewStates Visibility
        {
            get => _visibility;
            set => _visibility = value;
        }

        public virtual bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>The android:layout_gravity the layout gave this view (a drawer's side).</summary>
        internal string LayoutGravity { get; set; }

        /// <summary>The drawable resource last set as background (0 for none or a colour).</summary>
        internal int BackgroundResourceId { get; private set; }

        internal Drawable Background { get; private set; }

        public float TranslationY { get; set; }
        public float Rotation { get; set; }

        /// <summary>
        /// Width and Height give the last measured size. Android gives the size from the last
        /// layout pass (right minus left), which can differ from the measured size.
        /// </summary>
        public int Width => MeasuredWidth;
        public int Height => MeasuredHeight;
        public int Top { get; internal set; }
        internal int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public IBinder WindowToken => RootView is Window.DecorFrame ? WindowTokenInstance : null;
        private static readonly IBinder WindowTokenInstance = new Binder();

        /// <summary>Reads the layout attributes every view honours; subclasses read their own too.</summary>
        internal virtual void ApplyAttributes(IAttributeSet attrs)
        {
            var id = attrs.GetAttributeValue(Runtime.ResourceTable.AndroidNs.NamespaceName, "id");
            if (id != null && id.StartsWith("@")) Id = int.Parse(id.Substring(1));
            var visibility = attrs.GetAttributeValue(Runtime.ResourceTable.AndroidNs.NamespaceName, "visibility");
            if (visibility != null)
                Visibility = visibility switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            var enabled = attrs.GetAttributeValue(Runtime.ResourceTable.AndroidNs.NamespaceName, "enabled");
            if (enabled != null) Enabled = enabled != "false";
            var clickable = attrs.GetAttributeValue(Runtime.ResourceTable.AndroidNs.NamespaceName, "clickable");
            if (clickable != null) Clickable = clickable == "true";
            var tag = attrs.GetAttributeValue(Runtime.ResourceTable.AndroidNs.NamespaceName, "tag");
            if (tag != null) Tag = tag;
            var background = attrs.GetAttributeValue(Runtime.ResourceTable.AndroidNs.NamespaceName, "background");
            if (background != null && background.StartsWith("@") && int.TryParse(background.Substring(1), out var bg))
                BackgroundResourceId = bg;
            LayoutGravity = attrs.GetAttributeValue(Runtime.ResourceTable.AndroidNs.NamespaceName, "layout_gravity");
        }

        // ---- finding ----

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        /// <summary>The view with that id in this subtree, cast to T (null when there is none).</summary>
        public T FindViewById<T>(int id) where T : View
        {
            var view = FindViewById(id);
            if (view == null || view is T) return (T)view;
            throw new InvalidCastException(
                $"view '{Runtime.ResourceTable.NameOf(id) ?? id.ToString()}' is a {view.GetType().FullName}, not a {typeof(T).FullName}");
        }

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        internal Android.App.Activity GetActivity() => Context as Android.App.Activity;

        // ---- click, long click, touch ----

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnLayoutChangeListener : IJavaObject
        {
            void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
        }

        public interface IOnScrollChangeListener : IJavaObject
        {
            void OnScrollChange(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        private sealed class ClickEvents : Java.Lang.Object, IOnClickListener
        {
            public EventHandler Handlers;
            public void OnClick(View v) => Handlers?.Invoke(v, EventArgs.Empty);
        }

        private sealed class TouchEvents : Java.Lang.Object, IOnTouchListener
        {
            public EventHandler<TouchEventArgs> Handlers;
            public bool OnTouch(View v, MotionEvent e)
            {
                var args = new TouchEventArgs(true, e);
                Handlers?.Invoke(v, args);
                return args.Handled;
            }
        }

        public event EventHandler Click
        {
            add
            {
                if (_onClick is not ClickEvents) _onClick = new ClickEvents();
                ((ClickEvents)_onClick).Handlers += value;
                Clickable = true;
            }
            remove
            {
                if (_onClick is ClickEvents events) events.Handlers -= value;
            }
        }

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch
        {
            add
            {
                if (_onTouch is not TouchEvents) _onTouch = new TouchEvents();
                ((TouchEvents)_onTouch).Handlers += value;
            }
            remove
            {
                if (_onTouch is TouchEvents events) events.Handlers -= value;
            }
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            _onClick = l;
            if (l != null) Clickable = true;
        }

        public void SetOnTouchListener(IOnTouchListener l) => _onTouch = l;

        /// <summary>Runs the click listener; true when there was one.</summary>
        public virtual bool PerformClick()
        {
            if (_onClick != null)
            {
                _onClick.OnClick(this);
                return true;
            }
            return false;
        }

        /// <summary>Raises LongClick; true when a handler consumed it.</summary>
        public virtual bool PerformLongClick()
        {
            if (LongClick == null) return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Delivers a touch: the touch listener first (when enabled); if it does not consume the
        /// event, OnTouchEvent gets it.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && _onTouch != null && _onTouch.OnTouch(this, e)) return true;
            return OnTouchEvent(e);
        }

        /// <summary>A clickable, enabled view clicks when the finger comes up; a clickable one takes the touch.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Clickable) return false;
            // Any enabled Up event clicks here, with no Down needed before it. Android clicks only
            // when the press began on this view, so a lone Up never clicks there.
            if (Enabled && e.Action == MotionEventActions.Up) PerformClick();
            return true;
        }

        // ---- looks ----

        public void SetBackgroundResource(int resid)
        {
            BackgroundResourceId = resid;
            Background = resid == 0 ? null : new Drawable(resid);
        }

        public virtual void SetBackgroundColor(Color color)
        {
            BackgroundResourceId = 0;
            Background = new ColorDrawable(color);
        }

        /// <summary>
        /// Padding is dropped here. Android stores it, applies it when measuring and laying out,
        /// and reports it through the padding getters.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        /// <summary>
        /// No layout pass is scheduled, so this changes nothing. Android queues a new measure and
        /// layout.
        /// </summary>
        public void RequestLayout() { }

        protected virtual void OnDraw(Canvas canvas) { }

        protected virtual void OnDetachedFromWindow() { }

        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }

        /// <summary>
        /// This always takes focus and returns true. Android returns false unless the view is
        /// focusable, visible and enabled.
        /// </summary>
        public bool RequestFocus()
        {
            Focused = this;
            return true;
        }

        // ---- measuring ----

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>Takes the size the specs offer (0 when unspecified).</summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }

        // ---- animation ----

        public ViewPropertyAnimator Animate() => _animator ??= new ViewPropertyAnimator(this);

        /// <summary>Runs the animation at once: its listener hears start, then end on the main loop.</summary>
        public void StartAnimation(Animations.Animation animation)
        {
            Animation = animation;
            animation?.Run();
        }

        public void ClearAnimation() => Animation = null;

        public Animations.Animation Animation { get; set; }

        public override string ToString() =>
            GetType().Name + (Id != NoId ? "#" + (Runtime.ResourceTable.NameOf(Id) ?? Id.ToString()) : "");
    }

    public interface IViewParent : IJavaObject { }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1 << 30,
    }

    internal sealed class Binder : Java.Lang.Object, IBinder { }
}
