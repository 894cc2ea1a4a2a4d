// Stands in for the small Support V7 namespaces (Graphics.Drawable, Content.Res, Widget.Util).
using Android.Content;

namespace Android.Support.V7.Graphics.Drawable
{
    /// <summary>
    /// The drawer toggle's icon that turns from a hamburger into an arrow.
    /// </summary>
    public class DrawerArrowDrawable : Android.Graphics.Drawables.Drawable
    {
        /// <summary>Creates the icon.</summary>
        public DrawerArrowDrawable(Context context)
        {
        }

        /// <summary>How far the icon has turned into an arrow, from 0 to 1.</summary>
        internal float Progress { get; set; }
    }
}

namespace Android.Support.V7.Content.Res
{
    /// <summary>Makes the namespace exist; the app imports it and takes nothing from it.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Support.V7.Widget.Util
{
    /// <summary>Makes the namespace exist; the app imports it and takes nothing from it.</summary>
    internal static class NamespaceMarker
    {
    }
}
