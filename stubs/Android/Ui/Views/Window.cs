// Stand-in for Android.Views.Window (Mono.Android): the frame of an activity or dialog, keeping the settings the app gives it.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// The top-level frame of an activity or dialog. Real Android makes this abstract; the stand-in's host creates it directly.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        private readonly Context _context;
        private View _decorView;
        private int _features;
        private WindowManagerFlags _flags;
        private Drawable _background;
        private SoftInput _softInputMode;
        private Color _statusBarColor;

        /// <summary>Creates a window for the given context.</summary>
        public Window(Context context)
        {
            _context = context;
        }

        /// <summary>The layout parameters of the window.</summary>
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        /// <summary>The outermost view of the window; the content sits inside it.</summary>
        public View DecorView => _decorView ??= new FrameLayout(_context);

        /// <summary>Turns on an optional feature; returns whether it is supported.</summary>
        public bool RequestFeature(WindowFeatures featureId)
        {
            _features |= 1 << (int)featureId;
            return true;
        }

        /// <summary>Adds window flags.</summary>
        public void AddFlags(WindowManagerFlags flags)
        {
            _flags |= flags;
        }

        /// <summary>Sets the window's background.</summary>
        public void SetBackgroundDrawable(Drawable drawable)
        {
            _background = drawable;
        }

        /// <summary>Sets the window's width and height.</summary>
        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
        }

        /// <summary>Sets how the window reacts to the soft keyboard.</summary>
        public void SetSoftInputMode(SoftInput mode)
        {
            _softInputMode = mode;
        }

        /// <summary>Sets the colour of the status bar.</summary>
        public void SetStatusBarColor(Color color)
        {
            _statusBarColor = color;
        }
    }

    /// <summary>
    /// Layout parameters of a window.
    /// </summary>
    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        /// <summary>Creates parameters that fill the screen.</summary>
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        /// <summary>How much to dim what is behind the window, from 0 to 1.</summary>
        public float DimAmount { get; set; } = 1f;

        /// <summary>Style resource of the window's animations.</summary>
        public int WindowAnimations { get; set; }
    }
}
