// Stands in for Mono.Android's Android.Util: DisplayMetrics, IAttributeSet, ComplexUnitType and AndroidRuntimeException.
using Android.Runtime;

namespace Android.Util
{
    /// <summary>
    /// Units for dimension values.
    /// </summary>
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    /// <summary>
    /// The attributes of a view as written in a layout.
    /// </summary>
    public interface IAttributeSet : IJavaObject
    {
    }

    /// <summary>
    /// An unchecked exception of the Android framework.
    /// </summary>
    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        /// <summary>
        /// Creates an exception without a message.
        /// </summary>
        public AndroidRuntimeException()
        {
        }

        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public AndroidRuntimeException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Size and density of a display.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Logical density: pixels per dp.
        /// </summary>
        public float Density;

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public int HeightPixels;

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int WidthPixels;

        /// <summary>
        /// Empty metrics, to be filled by Display.GetMetrics.
        /// </summary>
        public DisplayMetrics()
        {
        }

        /// <summary>
        /// The metrics of the stand-in device's screen: a 1080x1920 phone at density 3 (360dp wide).
        /// </summary>
        internal static DisplayMetrics ForDevice()
        {
            return new DisplayMetrics { Density = 3f, WidthPixels = 1080, HeightPixels = 1920 };
        }
    }
}
