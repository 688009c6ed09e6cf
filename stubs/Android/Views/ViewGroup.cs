// A plain stand-in of the Android platform for running the app on .NET: ViewGroup, its layout
// params, and the window that holds an activity's or dialog's content.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        internal IReadOnlyList<View> Children => _children.ToArray();

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public void AddView(View child) => AddView(child, -1, null);

        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        /// <summary>A child already in another group is refused, as on the platform.</summary>
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new InvalidOperationException($"The specified child ({child}) already has a parent. Call RemoveView on the child's parent first.");
            @params ??= child.LayoutParameters;
            child.LayoutParameters = @params == null ? GenerateDefaultLayoutParams()
                : CheckLayoutParams(@params) ? @params : GenerateLayoutParams(@params);
            if (index < 0 || index > _children.Count) _children.Add(child);
            else _children.Insert(index, child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view)) view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children) child.Parent = null;
            _children.Clear();
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        protected virtual bool CheckLayoutParams(LayoutParams p) => p != null;

        protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

        /// <summary>The layout params a child inflated into this group gets.</summary>
        internal LayoutParams LayoutParamsForChild() => GenerateDefaultLayoutParams();

        /// <summary>False for children a person cannot see though they are visible (a pager's other pages, a closed drawer).</summary>
        internal virtual bool IsChildShown(View child) => true;

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var child in _children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m) BottomMargin = m.BottomMargin;
            }

            public int BottomMargin { get; set; }
        }
    }

    /// <summary>An activity's or dialog's window: DecorView is the root its content goes into.</summary>
    public sealed class Window : Java.Lang.Object
    {
        internal Window(Context context) { Content = new DecorFrame(context); }

        internal ViewGroup Content { get; }

        public View DecorView => Content;

        /// <summary>
        /// Width and height are ignored in this stub. On the platform they set the window's size.
        /// </summary>
        public void SetLayout(int width, int height) { }

        /// <summary>
        /// This stub always returns true without checking anything. The platform throws if this
        /// comes after content has been added, and returns false for a feature it does not support.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;

        internal sealed class DecorFrame : Android.Widget.FrameLayout
        {
            public DecorFrame(Context context) : base(context) { }
        }
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>A phone-sized display: 1080 x 1920 pixels at density 2.625.</summary>
    public sealed class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetToDefaults();
    }
}
