// A plain stand-in of the Android platform for running the app on .NET: the Android.Runtime glue
// the app's code names (attributes, handle ownership, JavaCast, the resource id fix-up).
using System;
using System.Linq;
using System.Reflection;
using Java.Lang;

namespace Android.Runtime
{
    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    /// <summary>Names a class by its platform name; layout files may use that name as a tag.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Marks an assembly's generated Resource class (IsApplication for the app's own).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class JavaObjectExtensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => (T)(object)instance;
    }

    public static class CharSequence
    {
        public static ICharSequence[] ArrayFromStringArray(string[] values) =>
            values?.Select(v => (ICharSequence)new Java.Lang.String(v)).ToArray();
    }

    /// <summary>
    /// A library's Resource class calls UpdateIdValues from its static constructors; it copies the
    /// application's ids into the library fields of the same nested class and name.
    /// </summary>
    public static class ResourceIdManager
    {
        private static bool _running;
        private static readonly System.Collections.Generic.HashSet<Type> Done = new System.Collections.Generic.HashSet<Type>();
        private static readonly object Gate = new object();

        public static void UpdateIdValues()
        {
            lock (Gate)
            {
                if (_running) return;
                _running = true;
                try
                {
                    var app = ResourceTable.AppResourceType;
                    if (app == null) return;
                    foreach (var lib in ResourceTable.LibraryResourceTypes())
                    {
                        if (lib == app || !Done.Add(lib)) continue;
                        foreach (var libNested in lib.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                        {
                            var appNested = app.GetNestedType(libNested.Name, BindingFlags.Public | BindingFlags.NonPublic);
                            if (appNested == null) continue;
                            foreach (var field in libNested.GetFields(BindingFlags.Public | BindingFlags.Static))
                            {
                                if (field.IsLiteral || field.IsInitOnly || field.FieldType != typeof(int)) continue;
                                var source = appNested.GetField(field.Name, BindingFlags.Public | BindingFlags.Static);
                                if (source != null && source.FieldType == typeof(int))
                                    field.SetValue(null, source.GetValue(null));
                            }
                        }
                    }
                }
                finally
                {
                    _running = false;
                }
            }
        }
    }
}
