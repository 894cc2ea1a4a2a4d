// Stand-in for Android.Graphics.Drawables (Mono.Android): things that can be drawn, kept as values only.
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Something that can be drawn, such as a colour or an image.
    /// </summary>
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>Makes this drawable's state its own and returns it.</summary>
        public virtual Drawable Mutate()
        {
            return this;
        }

        /// <summary>Tints the drawable with a colour by a Porter-Duff mode.</summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            SetColorFilter(new PorterDuffColorFilter(color, mode));
        }

        /// <summary>Sets the colour filter.</summary>
        public virtual void SetColorFilter(ColorFilter colorFilter)
        {
        }
    }

    /// <summary>
    /// A plain colour.
    /// </summary>
    public class ColorDrawable : Drawable
    {
        /// <summary>Creates a drawable of the colour.</summary>
        public ColorDrawable(Color color)
        {
        }
    }

    /// <summary>
    /// A bitmap.
    /// </summary>
    public class BitmapDrawable : Drawable
    {
        /// <summary>Creates a drawable of the bitmap.</summary>
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
        }
    }

    /// <summary>
    /// A stack of drawables.
    /// </summary>
    public class LayerDrawable : Drawable
    {
        /// <summary>Creates a stack of the given drawables.</summary>
        public LayerDrawable(Drawable[] layers)
        {
        }
    }

    /// <summary>
    /// Two layers that cross-fade from the first to the second.
    /// </summary>
    public class TransitionDrawable : LayerDrawable
    {
        /// <summary>Creates a transition between the given layers.</summary>
        public TransitionDrawable(Drawable[] layers) : base(layers)
        {
        }

        /// <summary>Fades to the second layer.</summary>
        public void StartTransition(int durationMillis)
        {
        }

        /// <summary>Fades back to the other layer.</summary>
        public void ReverseTransition(int duration)
        {
        }
    }
}
