// A plain stand-in of the Android platform for running the app on .NET: view animations. An
// animation started on a view tells its listener "start" at once and "end" on the main loop
// (an endlessly repeating one never ends); nothing moves.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        private IAnimationListener _listener;

        public interface IAnimationListener : IJavaObject
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }

        public long Duration { get; set; }

        public bool FillAfter { get; set; }

        public bool FillEnabled { get; set; }

        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;

        public int RepeatCount { get; set; }

        public void SetAnimationListener(IAnimationListener listener) => _listener = listener;

        public void StartNow() { }

        internal void Run()
        {
            _listener?.OnAnimationStart(this);
            if (RepeatCount != Infinite)
                Looper.MainLooper.Post(() => _listener?.OnAnimationEnd(this));
        }
    }

    public enum RepeatMode
    {
        Restart = 1,
    }

    public class TranslateAnimation : Animation
    {
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees) { }
    }

    public static class AnimationUtils
    {
        /// <summary>Reads anim/{name}.xml for its duration and repeat count.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            var root = ResourceTable.LoadXml(id, "anim").Root;
            var animation = new Animation();
            var duration = (string)root.Attribute(ResourceTable.AndroidNs + "duration");
            if (long.TryParse(duration, out var d)) animation.Duration = d;
            var repeat = (string)root.Attribute(ResourceTable.AndroidNs + "repeatCount");
            animation.RepeatCount = repeat == "infinite" ? Animation.Infinite : int.TryParse(repeat, out var r) ? r : 0;
            return animation;
        }
    }

    public interface IInterpolator : Android.Animation.ITimeInterpolator { }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator { }

    public class OvershootInterpolator : Java.Lang.Object, IInterpolator { }
}

namespace Android.Views.InputMethods
{
    /// <summary>No soft keyboard is ever shown here, so hiding it reports false.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    [Flags]
    public enum ShowFlags
    {
        Forced = 2,
    }
}
