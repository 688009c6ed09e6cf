// A plain stand-in of the Android platform for running the app on .NET: colours, typefaces,
// paint flags, the canvas and drawables. Nothing is drawn; the values are kept.
using System;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public readonly struct Color : IEquatable<Color>
    {
        private readonly int _argb;

        public Color(int argb) { _argb = argb; }

        public int ToArgb() => _argb;

        public static Color DarkGray => new Color(unchecked((int)0xFF444444));

        public bool Equals(Color other) => _argb == other._argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => _argb;
        public static bool operator ==(Color a, Color b) => a._argb == b._argb;
        public static bool operator !=(Color a, Color b) => a._argb != b._argb;
        public static implicit operator int(Color c) => c._argb;

        public override string ToString() => "#" + _argb.ToString("X8");
    }

    [Flags]
    public enum PaintFlags
    {
        UnderlineText = 8,
    }

    /// <summary>A font; made from an asset file, which must exist.</summary>
    public sealed class Typeface : Java.Lang.Object
    {
        private Typeface(string path) { Path = path; }

        internal string Path { get; }

        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            var file = mgr.PathOf(path);
            if (!System.IO.File.Exists(file)) throw new Java.Lang.Exception("Font asset not found " + path);
            return new Typeface(file);
        }
    }

    public sealed class Canvas : Java.Lang.Object { }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable, remembered by its resource id.</summary>
    public class Drawable : Java.Lang.Object
    {
        public Drawable() { }

        internal Drawable(int resourceId) { ResourceId = resourceId; }

        internal int ResourceId { get; }

        public interface ICallback : IJavaObject { }

        public void SetBounds(int left, int top, int right, int bottom) { }

        public bool SetLevel(int level) => true;

        public virtual void Draw(Canvas canvas) { }

        public void SetCallback(ICallback cb) { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; }
    }

    public class RotateDrawable : Drawable
    {
        public Drawable Drawable { get; set; }
    }
}
