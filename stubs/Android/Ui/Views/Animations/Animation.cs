// Stand-in for Android.Views.Animations (Mono.Android): view animations and interpolators, kept as values only.
using Android.Animation;
using Android.Content;

namespace Android.Views.Animations
{
    /// <summary>
    /// An animation that can be applied to a view.
    /// </summary>
    public abstract class Animation : Java.Lang.Object
    {
        /// <summary>Length of the animation in milliseconds.</summary>
        public long Duration { get; set; }
    }

    /// <summary>
    /// An animation of a view's opacity.
    /// </summary>
    public class AlphaAnimation : Animation
    {
        private readonly float _fromAlpha;
        private readonly float _toAlpha;

        /// <summary>Creates an animation from one opacity to another.</summary>
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
            _fromAlpha = fromAlpha;
            _toAlpha = toAlpha;
        }
    }

    /// <summary>
    /// Loads animations from resources.
    /// </summary>
    public static class AnimationUtils
    {
        /// <summary>Loads the animation resource.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            return new ResourceAnimation(id);
        }

        /// <summary>An animation loaded from a resource.</summary>
        private sealed class ResourceAnimation : Animation
        {
            private readonly int _resourceId;

            public ResourceAnimation(int resourceId)
            {
                _resourceId = resourceId;
            }
        }
    }

    /// <summary>
    /// Maps the elapsed fraction of an animation to its progress.
    /// </summary>
    public interface IInterpolator : ITimeInterpolator
    {
    }

    /// <summary>
    /// Base of the built-in interpolators.
    /// </summary>
    public abstract class BaseInterpolator : Java.Lang.Object, IInterpolator
    {
    }

    /// <summary>
    /// An interpolator that bounces at the end.
    /// </summary>
    public class BounceInterpolator : BaseInterpolator
    {
    }

    /// <summary>
    /// An interpolator that starts fast and slows down.
    /// </summary>
    public class DecelerateInterpolator : BaseInterpolator
    {
    }

    /// <summary>
    /// An interpolator that goes past the end and comes back.
    /// </summary>
    public class OvershootInterpolator : BaseInterpolator
    {
    }
}
