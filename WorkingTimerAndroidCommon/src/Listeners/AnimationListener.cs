/*
 * Forwards Android animation start, repeat and end notifications to delegates given at
 * construction. Any delegate left null turns its notification into a no-op.
 */
using Android.Runtime;
using Android.Views.Animations;
using System;

namespace WorkingTimer.AndroidCommon.Listeners
{
    public class AnimationListener : Java.Lang.Object, Animation.IAnimationListener
    {
        private readonly Action<Animation> _onStart;
        /// <summary>
        /// The delegate invoked for the repeat notification.
        /// </summary>
        private readonly Action<Animation> _onRepease;
        private readonly Action<Animation> _onEnd;

        /// <summary>
        /// All three delegates are optional, so a caller can pass only onEnd by name.
        /// </summary>
        public AnimationListener(Action<Animation> onStart = null, Action<Animation> onRepease = null, Action<Animation> onEnd = null)
        {
            _onStart = onStart;
            _onRepease = onRepease;
            _onEnd = onEnd;
        }

        #region Implementation of Animation.IAnimationListener

        public void OnAnimationEnd(Animation animation)
        {
            _onEnd?.Invoke(animation);
        }

        public void OnAnimationRepeat(Animation animation)
        {
            _onRepease?.Invoke(animation);
        }

        public void OnAnimationStart(Animation animation)
        {
            _onStart?.Invoke(animation);
        }

        #endregion
    }
}
