// A plain stand-in of the Android platform for running the app on .NET: ValueAnimator. Start
// posts one Update with the end value to the main loop; an endlessly repeating animator does
// not go on (nothing is drawn here).
using System;
using Android.OS;
using Android.Runtime;

namespace Android.Animation
{
    public interface ITimeInterpolator : IJavaObject { }

    public enum ValueAnimatorRepeatMode
    {
        Restart = 1,
    }

    public class ValueAnimator : Java.Lang.Object
    {
        public const int Infinite = -1;

        private readonly Java.Lang.Object _end;

        private bool _cancelled;

        private ValueAnimator(Java.Lang.Object end) { _end = end; }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
            public ValueAnimator Animation { get; }
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public ValueAnimatorRepeatMode RepeatMode { get; set; }

        public int RepeatCount { get; set; }

        public Java.Lang.Object AnimatedValue { get; private set; }

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator(values[values.Length - 1]);

        public ValueAnimator SetDuration(long duration) => this;

        public void SetInterpolator(ITimeInterpolator value) { }

        public void Start() => Looper.MainLooper.Post(() =>
        {
            if (_cancelled)
                return;
            AnimatedValue = _end;
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        });

        public void Cancel() => _cancelled = true;
    }
}
