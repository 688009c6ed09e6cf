// A plain stand-in of an outside library for running the app on .NET: Refractored.Controls'
// CircleImageView (an image view drawn round), here a plain ImageView of the Android stand-in.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Refractored.Controls
{
    public class CircleImageView : ImageView
    {
        public CircleImageView(Context context) : base(context) { }

        public CircleImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
