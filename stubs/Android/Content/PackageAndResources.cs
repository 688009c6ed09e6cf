// A plain stand-in of the Android platform for running the app on .NET: Android.Content.PM
// (package info, permissions, orientation) and Android.Content.Res (Resources, Configuration,
// AssetManager). Resources reads the app's values/*.xml through the resource table.
using System;
using System.IO;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content.PM
{
    public sealed class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>The app's version comes from the entry assembly.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var asm = System.Reflection.Assembly.GetEntryAssembly();
            var version = asm?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = version.ToString(3),
                VersionCode = version.Major * 10000 + version.Minor * 100 + Math.Max(0, version.Build),
            };
        }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0,
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public sealed class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public Configuration Configuration { get; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; } = Metrics();

        private static DisplayMetrics Metrics()
        {
            var metrics = new DisplayMetrics();
            metrics.SetToDefaults();
            return metrics;
        }

        public string GetString(int id) => ResourceTable.GetString(id);

        /// <summary>Fills the string's Java format specifiers (%1$s, %d, %.2f) with the arguments.</summary>
        public string GetString(int id, params object[] formatArgs) => ResourceTable.Format(ResourceTable.GetString(id), formatArgs);

        public string GetText(int id) => ResourceTable.GetString(id);

        public int GetColor(int id) => ResourceTable.GetColor(id);

        public string[] GetStringArray(int id) => ResourceTable.GetStringArray(id);

        public Drawable GetDrawable(int id, Theme theme) => new Drawable(id);

        public sealed class Theme : Java.Lang.Object { }
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale => Java.Util.Locale.Default;
    }

    /// <summary>The app's assets: files under an "Assets" folder beside the program.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        internal string PathOf(string name) => Path.Combine(AppContext.BaseDirectory, "Assets", name);
    }
}
