// Stands in for Mono.Android's Java.Lang.Object, the root of the host classes.
using System;
using System.Globalization;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// Base class of every host class; wraps primitive values the way Xamarin's conversions do.
    /// </summary>
    public class Object : IJavaObject, IDisposable
    {
        /// <summary>
        /// Creates an object.
        /// </summary>
        public Object()
        {
        }

        /// <summary>
        /// The handle of the Java peer (always zero in the stand-in).
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        /// <summary>
        /// Returns this object as <typeparamref name="T"/>, or null when it is not one.
        /// </summary>
        public T JavaCast<T>() where T : class
        {
            return this as T;
        }

        /// <summary>
        /// Releases the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases what the object holds; subclasses with resources override it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Wraps a string as a Java string.
        /// </summary>
        public static implicit operator Object(string value) => value == null ? null : new String(value);

        /// <summary>
        /// Wraps a bool as a Java Boolean.
        /// </summary>
        public static implicit operator Object(bool value) => new JavaBox(value);

        /// <summary>
        /// Wraps an int as a Java Integer.
        /// </summary>
        public static implicit operator Object(int value) => new JavaBox(value);

        /// <summary>
        /// Wraps a long as a Java Long.
        /// </summary>
        public static implicit operator Object(long value) => new JavaBox(value);

        /// <summary>
        /// Wraps a float as a Java Float.
        /// </summary>
        public static implicit operator Object(float value) => new JavaBox(value);

        /// <summary>
        /// Wraps a double as a Java Double.
        /// </summary>
        public static implicit operator Object(double value) => new JavaBox(value);

        /// <summary>
        /// The string form of the object (null stays null).
        /// </summary>
        public static explicit operator string(Object value) => value?.ToString();

        /// <summary>
        /// Unwraps a Java Boolean.
        /// </summary>
        public static explicit operator bool(Object value) => Convert.ToBoolean(Unwrap(value), CultureInfo.InvariantCulture);

        /// <summary>
        /// Unwraps a Java Integer.
        /// </summary>
        public static explicit operator int(Object value) => Convert.ToInt32(Unwrap(value), CultureInfo.InvariantCulture);

        /// <summary>
        /// Unwraps a Java Long.
        /// </summary>
        public static explicit operator long(Object value) => Convert.ToInt64(Unwrap(value), CultureInfo.InvariantCulture);

        /// <summary>
        /// Unwraps a Java Float.
        /// </summary>
        public static explicit operator float(Object value) => Convert.ToSingle(Unwrap(value), CultureInfo.InvariantCulture);

        /// <summary>
        /// Unwraps a Java Double.
        /// </summary>
        public static explicit operator double(Object value) => Convert.ToDouble(Unwrap(value), CultureInfo.InvariantCulture);

        /// <summary>
        /// Unwraps a Java Boolean, or null.
        /// </summary>
        public static explicit operator bool?(Object value) => value == null ? null : (bool)value;

        /// <summary>
        /// Unwraps a Java Integer, or null.
        /// </summary>
        public static explicit operator int?(Object value) => value == null ? null : (int)value;

        /// <summary>
        /// Unwraps a Java Long, or null.
        /// </summary>
        public static explicit operator long?(Object value) => value == null ? null : (long)value;

        /// <summary>
        /// Unwraps a Java Float, or null.
        /// </summary>
        public static explicit operator float?(Object value) => value == null ? null : (float)value;

        /// <summary>
        /// Unwraps a Java Double, or null.
        /// </summary>
        public static explicit operator double?(Object value) => value == null ? null : (double)value;

        /// <summary>
        /// Wraps any managed value as a Java object (Java objects pass through).
        /// </summary>
        internal static Object Wrap(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object javaObject:
                    return javaObject;
                case string text:
                    return new String(text);
                default:
                    return new JavaBox(value);
            }
        }

        /// <summary>
        /// The managed value inside a wrapped primitive or string, or the object itself.
        /// </summary>
        internal static object Unwrap(Object value)
        {
            switch (value)
            {
                case null:
                    throw new NullPointerException();
                case JavaBox box:
                    return box.Value;
                case String text:
                    return text.ToString();
                default:
                    throw new ClassCastException(value.GetType().FullName);
            }
        }
    }

    /// <summary>
    /// A boxed primitive (Boolean, Integer, Long, Float, Double) as the conversions create it.
    /// </summary>
    internal sealed class JavaBox : Object
    {
        public JavaBox(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override string ToString()
        {
            return Value is bool flag ? (flag ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is JavaBox other && Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return Value?.GetHashCode() ?? 0;
        }
    }
}
