// A plain stand-in of the Android platform for running the app on .NET: the Java.Lang types the
// app calls. Java.Lang.Object is a plain .NET object; when it only wraps a .NET value (a view's
// Tag = 5L, an animator value) the value travels in it and comes back through the conversions.
using System;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        private static long _nextHandle;
        /// <summary>
        /// The handle here is only a number counted up per object, unlike .NET for Android, where
        /// it is a JNI reference to a Java object.
        /// </summary>
        private readonly IntPtr _handle = new IntPtr(Interlocked.Increment(ref _nextHandle));

        /// <summary>The .NET value this object carries, when it was made from one.</summary>
        internal object NetValue;

        public Object() { }

        /// <summary>
        /// This stub ignores both arguments, unlike .NET for Android, where this constructor wraps
        /// the given Java reference.
        /// </summary>
        protected Object(IntPtr javaReference, JniHandleOwnership transfer) { }

        internal Object(object netValue) { NetValue = netValue; }

        public IntPtr Handle => _handle;

        public override string ToString() => NetValue != null ? Convert.ToString(NetValue, System.Globalization.CultureInfo.CurrentCulture) : base.ToString();

        public override bool Equals(object obj)
        {
            if (NetValue != null && obj is Object other && other.NetValue != null)
                return NetValue.Equals(other.NetValue);
            return base.Equals(obj);
        }

        public override int GetHashCode() => NetValue?.GetHashCode() ?? base.GetHashCode();

        /// <summary>Wraps any .NET value; Java objects are returned as they are.</summary>
        internal static Object Wrap(object value) => value switch
        {
            null => null,
            Object o => o,
            string s => new String(s),
            _ => new Object(value),
        };

        /// <summary>The .NET value inside, or the object itself.</summary>
        internal static object Unwrap(object value) => value is Object o && o.NetValue != null ? o.NetValue : value;

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);

        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => Convert.ToInt32(Unwrap(value));
        public static explicit operator long(Object value) => Convert.ToInt64(Unwrap(value));
    }

    public interface ICharSequence : IJavaObject
    {
        int Length();
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value) : base((object)(value ?? string.Empty)) { _value = value ?? string.Empty; }

        public int Length() => _value.Length;
        public override string ToString() => _value;
    }

    public sealed class Integer : Object
    {
        public Integer(int value) : base((object)value) { }
        public static explicit operator Integer(int value) => new Integer(value);
    }

    public sealed class Long : Object
    {
        public Long(long value) : base((object)value) { }
        public static explicit operator Long(long value) => new Long(value);
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
        protected Throwable(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>
        /// Every Throwable gives the same handle in this stub, unlike .NET for Android, where it is
        /// the instance's own JNI reference.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero + 1;

        public static Throwable FromException(System.Exception e) =>
            e as Throwable ?? new Throwable(e?.Message, e);
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
        protected Exception(IntPtr javaReference, JniHandleOwnership transfer) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, System.Exception inner) : base(message, inner) { }
        protected RuntimeException(IntPtr javaReference, JniHandleOwnership transfer) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }
}
