// Stand-in for Android.Widget ImageView, ImageButton, ProgressBar and Space (Mono.Android): simple views that keep what they are given.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// A view that shows an image.
    /// </summary>
    public class ImageView : View
    {
        private int _imageResource;
        private ScaleType _scaleType;
        private ColorFilter _colorFilter;

        /// <summary>Creates an image view for the given context.</summary>
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>Creates an image view for the given context with attributes from a layout.</summary>
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>The image shown, or null.</summary>
        public Drawable Drawable { get; private set; }

        /// <summary>Shows a bitmap.</summary>
        public void SetImageBitmap(Bitmap bm)
        {
            Drawable = bm == null ? null : new BitmapDrawable(null, bm);
            _imageResource = 0;
        }

        /// <summary>Shows a drawable.</summary>
        public void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
            _imageResource = 0;
        }

        /// <summary>Shows a drawable resource.</summary>
        public void SetImageResource(int resId)
        {
            _imageResource = resId;
            Drawable = null;
        }

        /// <summary>Sets how the image is fitted into the view.</summary>
        public void SetScaleType(ScaleType scaleType)
        {
            _scaleType = scaleType;
        }

        /// <summary>Sets the colour filter of the image.</summary>
        public void SetColorFilter(ColorFilter cf)
        {
            _colorFilter = cf;
        }

        /// <summary>Ways to fit an image into the view.</summary>
        public sealed class ScaleType : Java.Lang.Object
        {
            /// <summary>Scale to cover the view, cropping the rest.</summary>
            public static readonly ScaleType CenterCrop = new ScaleType();

            private ScaleType()
            {
            }
        }
    }

    /// <summary>
    /// A tappable image.
    /// </summary>
    public class ImageButton : ImageView
    {
        /// <summary>Creates an image button for the given context.</summary>
        public ImageButton(Context context) : base(context)
        {
        }

        /// <summary>Creates an image button for the given context with attributes from a layout.</summary>
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>An image button takes taps itself.</summary>
        internal override bool IsClickable => true;
    }

    /// <summary>
    /// A progress indicator from 0 to 100.
    /// </summary>
    public class ProgressBar : View
    {
        private const int Max = 100;

        private int _progress;

        /// <summary>Creates a progress bar for the given context.</summary>
        public ProgressBar(Context context) : base(context)
        {
        }

        /// <summary>Creates a progress bar for the given context with attributes from a layout.</summary>
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>The progress, kept between 0 and 100.</summary>
        public int Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                _progress = value < 0 ? 0 : value > Max ? Max : value;
            }
        }

        /// <summary>The drawable of the bar.</summary>
        public Drawable ProgressDrawable { get; set; }
    }

    /// <summary>
    /// Empty space between views.
    /// </summary>
    public sealed class Space : View
    {
        /// <summary>Creates a space for the given context.</summary>
        public Space(Context context) : base(context)
        {
        }

        /// <summary>Creates a space for the given context with attributes from a layout.</summary>
        public Space(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
