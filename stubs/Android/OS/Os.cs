// A plain stand-in of the Android platform for running the app on .NET: Android.OS values
// (Bundle, Build, Environment, IParcelable).
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    public interface IParcelable : IJavaObject { }

    /// <summary>A window's token (compared, never used).</summary>
    public interface IBinder : IJavaObject { }

    /// <summary>A key/value map of .NET values.</summary>
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();

        public Bundle() { }

        public bool ContainsKey(string key) => Map.ContainsKey(key);

        public void PutString(string key, string value) => Map[key] = value;
        public void PutBoolean(string key, bool value) => Map[key] = value;
        public void PutInt(string key, int value) => Map[key] = value;
        public void PutDouble(string key, double value) => Map[key] = value;

        public bool GetBoolean(string key) => Map.TryGetValue(key, out var v) && v is bool b && b;
        public int GetInt(string key) => Map.TryGetValue(key, out var v) && v is int i ? i : 0;
        public string GetString(string key) => Get<string>(key, null);

        internal T Get<T>(string key, T defaultValue) =>
            Map.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
    }

    public static class Build
    {
        /// <summary>Reading the serial needs a permission the app does not hold; it answers "unknown".</summary>
        public static string Serial => "unknown";

        public static class VERSION
        {
            public static string Release => "13";
        }
    }

    public static class Environment
    {
        /// <summary>The shared storage root: a folder "external" under the app's data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = System.IO.Path.Combine(Android.App.StandInHost.DataFolderPath, "external");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}
