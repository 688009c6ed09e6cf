/*
 * Resolves a color resource id into an Android Color for the given context, through ContextCompat.
 */
using Android.Content;
using Android.Graphics;
using AndroidX.Core.Content;

namespace WorkingTimer.AndroidCommon
{
    public static class ContextExtensions
    {
        public static Color LoadColor(this Context context, int id)
            => new Color(ContextCompat.GetColor(context, id));
    }
}
