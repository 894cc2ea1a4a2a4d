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
