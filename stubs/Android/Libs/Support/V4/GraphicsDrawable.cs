// Stands in for the Support V4 DrawableCompat helper.
using Android.Content.Res;
using Android.Graphics;

namespace Android.Support.V4.Graphics.Drawable
{
    /// <summary>
    /// Version-independent tinting of drawables.
    /// </summary>
    public sealed class DrawableCompat : Java.Lang.Object
    {
        /// <summary>
        /// Returns a drawable that can be tinted (the drawable itself here).
        /// </summary>
        public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable)
        {
            return drawable;
        }

        /// <summary>
        /// Tints the drawable with one colour (source-in, as tinting does by default).
        /// </summary>
        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint)
        {
            drawable?.SetColorFilter(new Color(tint), PorterDuff.Mode.SrcIn);
        }

        /// <summary>
        /// Tints the drawable with a state-dependent colour list.
        /// </summary>
        public static void SetTintList(Android.Graphics.Drawables.Drawable drawable, ColorStateList tint)
        {
            // State-dependent tints only matter when drawing, which the stand-in does not do.
        }
    }
}
