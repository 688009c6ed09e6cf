// A plain stand-in of the Android platform for running the app on .NET: Android.Util (the log,
// written to standard error, and display metrics).
using System;

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    /// <summary>A phone-sized display: 1080 x 1920 pixels at density 2.625.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }

        public void SetToDefaults()
        {
            Density = 2.625f;
            WidthPixels = 1080;
            HeightPixels = 1920;
        }
    }
}
