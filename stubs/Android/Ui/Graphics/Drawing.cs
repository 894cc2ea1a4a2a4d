// Stand-in for the drawing types of Android.Graphics (Mono.Android): Canvas, Paint, colour filters, transfer modes and geometry. Nothing is drawn.
namespace Android.Graphics
{
    /// <summary>
    /// Draws onto a bitmap. The stand-in draws nothing.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        /// <summary>Creates a canvas that draws into the bitmap.</summary>
        public Canvas(Bitmap bitmap)
        {
        }

        /// <summary>Fills the canvas with a colour.</summary>
        public void DrawARGB(int a, int r, int g, int b)
        {
        }

        /// <summary>Draws part of a bitmap into a rectangle.</summary>
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
        }

        /// <summary>Draws a rectangle with rounded corners.</summary>
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }
    }

    /// <summary>
    /// Style and colour used for drawing.
    /// </summary>
    public class Paint : Java.Lang.Object
    {
        /// <summary>Creates a paint with default settings.</summary>
        public Paint()
        {
        }

        /// <summary>The drawing colour.</summary>
        public Color Color { get; set; }

        /// <summary>Whether edges are smoothed.</summary>
        public bool AntiAlias { get; set; }

        /// <summary>Sets the transfer mode and returns it.</summary>
        public Xfermode SetXfermode(Xfermode xfermode)
        {
            return xfermode;
        }
    }

    /// <summary>
    /// Changes the colour of drawn pixels.
    /// </summary>
    public class ColorFilter : Java.Lang.Object
    {
    }

    /// <summary>
    /// A colour filter that blends with one colour by a Porter-Duff mode.
    /// </summary>
    public class PorterDuffColorFilter : ColorFilter
    {
        /// <summary>Creates the filter.</summary>
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
        }
    }

    /// <summary>
    /// How drawn pixels combine with those already there.
    /// </summary>
    public class Xfermode : Java.Lang.Object
    {
    }

    /// <summary>
    /// A transfer mode given by a Porter-Duff mode.
    /// </summary>
    public class PorterDuffXfermode : Xfermode
    {
        /// <summary>Creates the transfer mode.</summary>
        public PorterDuffXfermode(PorterDuff.Mode mode)
        {
        }
    }

    /// <summary>
    /// Porter-Duff compositing.
    /// </summary>
    public sealed class PorterDuff : Java.Lang.Object
    {
        private PorterDuff()
        {
        }

        /// <summary>Porter-Duff modes.</summary>
        public sealed class Mode : Java.Lang.Object
        {
            /// <summary>Keeps the source where the destination is.</summary>
            public static readonly Mode SrcIn = new Mode();

            private Mode()
            {
            }
        }
    }

    /// <summary>
    /// A rectangle with int coordinates.
    /// </summary>
    public class Rect : Java.Lang.Object
    {
        /// <summary>Creates the rectangle.</summary>
        public Rect(int left, int top, int right, int bottom)
        {
        }
    }

    /// <summary>
    /// A rectangle with float coordinates.
    /// </summary>
    public class RectF : Java.Lang.Object
    {
        /// <summary>Creates a copy of an int rectangle.</summary>
        public RectF(Rect r)
        {
        }
    }

    /// <summary>
    /// A geometric path.
    /// </summary>
    public class Path : Java.Lang.Object
    {
    }

    /// <summary>
    /// A point with int coordinates.
    /// </summary>
    public class Point : Java.Lang.Object
    {
    }

    /// <summary>
    /// A font.
    /// </summary>
    public class Typeface : Java.Lang.Object
    {
        /// <summary>Creates a font with the given style (the stand-in makes it).</summary>
        internal Typeface(TypefaceStyle style)
        {
            Style = style;
        }

        /// <summary>The font's style.</summary>
        public TypefaceStyle Style { get; }

        /// <summary>Loads a font from the app's assets.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            return new Typeface(TypefaceStyle.Normal);
        }
    }

    /// <summary>Font styles.</summary>
    public enum TypefaceStyle
    {
        Normal = 0,
        Italic = 2,
    }
}
