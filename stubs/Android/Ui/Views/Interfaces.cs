// Stand-in for the view interfaces of Android.Views (Mono.Android): IViewParent, IViewManager, IWindowManager, IMenu, IMenuItem.
using Android.Runtime;

namespace Android.Views
{
    /// <summary>
    /// Something that can be the parent of a view.
    /// </summary>
    public interface IViewParent : IJavaObject
    {
    }

    /// <summary>
    /// Something that adds and removes views.
    /// </summary>
    public interface IViewManager : IJavaObject
    {
    }

    /// <summary>
    /// The window manager system service.
    /// </summary>
    public interface IWindowManager : IViewManager
    {
        /// <summary>The display the windows are shown on.</summary>
        Display DefaultDisplay { get; }
    }

    /// <summary>
    /// An options menu.
    /// </summary>
    public interface IMenu : IJavaObject
    {
    }

    /// <summary>
    /// One item of an options menu.
    /// </summary>
    public interface IMenuItem : IJavaObject
    {
        /// <summary>The view shown in place of the item, or null.</summary>
        View ActionView { get; }

        /// <summary>Whether the item is shown.</summary>
        bool IsVisible { get; }
    }
}
