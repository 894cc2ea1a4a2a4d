// Stand-in for Android.Views.Display (Mono.Android) and the window manager service that hands it out.
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// The screen, with its size and density.
    /// </summary>
    public class Display : Java.Lang.Object
    {
        private readonly DisplayMetrics _metrics;

        /// <summary>Creates a display described by the given metrics (the host makes it).</summary>
        internal Display(DisplayMetrics metrics)
        {
            _metrics = metrics;
        }

        /// <summary>Copies the display's size and density into the given metrics.</summary>
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            if (_metrics == null || outMetrics == null)
            {
                return;
            }

            outMetrics.WidthPixels = _metrics.WidthPixels;
            outMetrics.HeightPixels = _metrics.HeightPixels;
            outMetrics.Density = _metrics.Density;
        }
    }

    /// <summary>
    /// The stand-in's window manager service: it only hands out the display.
    /// </summary>
    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        /// <summary>Creates the service for the display described by the given metrics.</summary>
        internal WindowManagerImpl(DisplayMetrics metrics)
        {
            DefaultDisplay = new Display(metrics);
        }

        /// <inheritdoc/>
        public Display DefaultDisplay { get; }
    }
}
