/*
 * A button that swaps its label for a spinning drawable while loading. SetIsLoading only sets a
 * flag, and tears the animation down when loading is turned off. OnDraw reads that flag on every
 * draw: it either paints the loader, blanks the text and disables the button, or it restores the
 * saved label and enables the button. DrawLoader builds the rotating drawable and an endless
 * animator on the first loading draw, then paints with the animator's latest value.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using AndroidX.AppCompat.Widget;

namespace WorkingTimer.AndroidCommon.CustomElements
{
    public class LoadingButton : AppCompatButton
    {
        private bool _isLoading;
        private RotateDrawable _dLoading = null;
        private ValueAnimator _animator = null;
        private int _resIdLoader;
        /// <summary>
        /// The label is captured once in Init. Every non-loading draw writes it back when it is not
        /// blank, so later changes to Text do not stick.
        /// </summary>
        private string _text = string.Empty;
        /// <summary>
        /// Holds the last animator value, 0 to 10000, which becomes the drawable level on the next
        /// draw.
        /// </summary>
        public int _angle = 0;

        public LoadingButton(Context context) : base(context)
        {
            Init();
        }

        public LoadingButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(attrs);
        }

        public LoadingButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(attrs);
        }

        protected LoadingButton(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        private void Init(IAttributeSet attrs = null)
        {
            _text = Text;

            if (attrs != null)
            {
                var s = attrs.GetAttributeValue("http://schemas.android.com/apk/res-auto", "loading_drawable");
                // The attribute holds a resource reference. Its first character is dropped and the
                // rest is parsed as the drawable id that DrawLoader uses.
                _resIdLoader = int.Parse(s.Substring(1, s.Length - 1));
            }
        }

        public void SetIsLoading(bool isLoading)
        {
            _isLoading = isLoading;
            if (!isLoading)
            {
                StopLoader();
            }
        }

        protected override void OnDetachedFromWindow()
        {
            // The loader is built again on the next loading draw after reattaching.
            StopLoader();
            base.OnDetachedFromWindow();
        }

        private void StopLoader()
        {
            _animator?.Cancel();
            _animator = null;
            _dLoading = null;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if (_isLoading)
            {
                DrawLoader(canvas);
                Text = string.Empty;
                Enabled = false;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(_text))
                {
                    Text = _text;
                }
                Enabled = true;
            }
        }

        private void DrawLoader(Canvas canvas)
        {
            // Centres a square whose side is Height minus twice the inset. For 300x100, separation
            // is 100, so the bounds run from 112,12 to 188,88, a 76-pixel square.
            var separation = (Width - Height) / 2;
            var inset = 12;
            var left = separation + inset;
            var right = Width - separation - inset;
            var bottom = Height - inset;
            var top = inset;

            // The first loading draw only creates the drawable and starts the animator; nothing is
            // painted until the next draw.
            if (_dLoading == null)
            {
                _dLoading = new RotateDrawable()
                {
                    Drawable = Resources.GetDrawable(_resIdLoader, null),
                };

                _dLoading.SetBounds(left, top, right, bottom);
                _dLoading.SetCallback(this);

                // Levels 0 to 10000 span the drawable's whole rotation range, so the loader makes
                // one linear pass per second and restarts forever.
                var valueAnimator = ValueAnimator.OfInt(0, 10000);
                valueAnimator.SetDuration(1000);
                valueAnimator.RepeatMode = ValueAnimatorRepeatMode.Restart;
                valueAnimator.RepeatCount = ValueAnimator.Infinite;
                valueAnimator.SetInterpolator(new LinearInterpolator());
                valueAnimator.Update += (_, e) =>
                {
                    // Only stores the value; the else branch below applies it as the level.
                    _angle = (int)e.Animation.AnimatedValue;
                };
                valueAnimator.Start();
                _animator = valueAnimator;

            }
            else
            {
                _dLoading.SetBounds(left, top, right, bottom);
                _dLoading.SetLevel(_angle);
                _dLoading.Draw(canvas);
            }

        }
    }

}
