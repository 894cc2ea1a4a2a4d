// Stands in for the Support V4 widgets DrawerLayout and SwipeRefreshLayout.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
    /// <summary>
    /// A layout with drawers that slide in from its edges.
    /// </summary>
    public class DrawerLayout : ViewGroup
    {
        /// <summary>Creates the layout.</summary>
        public DrawerLayout(Context context) : base(context)
        {
        }

        /// <summary>Creates the layout from layout attributes.</summary>
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Raised when a drawer has opened fully.</summary>
        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

        /// <summary>Raised when a drawer has closed fully.</summary>
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        /// <summary>Raised while a drawer moves.</summary>
        public event EventHandler<DrawerSlideEventArgs> DrawerSlide;

        /// <summary>
        /// Whether the drawer at the edge <paramref name="drawerGravity"/> is open; the stand-in's drawers never open.
        /// </summary>
        public bool IsDrawerOpen(int drawerGravity)
        {
            return false;
        }

        /// <summary>
        /// Adds a listener told about drawer moves; the stand-in's drawers never move, so it is not kept.
        /// </summary>
        public void AddDrawerListener(IDrawerListener listener)
        {
        }

        /// <summary>
        /// Closes every open drawer.
        /// </summary>
        public void CloseDrawers()
        {
        }

        /// <summary>
        /// Listener of drawer moves.
        /// </summary>
        public interface IDrawerListener : IJavaObject
        {
            /// <summary>A drawer has closed fully.</summary>
            void OnDrawerClosed(Android.Views.View drawerView);

            /// <summary>A drawer has opened fully.</summary>
            void OnDrawerOpened(Android.Views.View drawerView);

            /// <summary>A drawer moved; <paramref name="slideOffset"/> runs from 0 (closed) to 1 (open).</summary>
            void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);

            /// <summary>The drawers' motion state changed.</summary>
            void OnDrawerStateChanged(int newState);
        }

        /// <summary>Arguments of <see cref="DrawerOpened"/>.</summary>
        public class DrawerOpenedEventArgs : EventArgs
        {
            /// <summary>Creates the arguments.</summary>
            public DrawerOpenedEventArgs(Android.Views.View drawerView)
            {
                DrawerView = drawerView;
            }

            /// <summary>The drawer that opened.</summary>
            public Android.Views.View DrawerView { get; }
        }

        /// <summary>Arguments of <see cref="DrawerClosed"/>.</summary>
        public class DrawerClosedEventArgs : EventArgs
        {
            /// <summary>Creates the arguments.</summary>
            public DrawerClosedEventArgs(Android.Views.View drawerView)
            {
                DrawerView = drawerView;
            }

            /// <summary>The drawer that closed.</summary>
            public Android.Views.View DrawerView { get; }
        }

        /// <summary>Arguments of <see cref="DrawerSlide"/>.</summary>
        public class DrawerSlideEventArgs : EventArgs
        {
            /// <summary>Creates the arguments.</summary>
            public DrawerSlideEventArgs(Android.Views.View drawerView, float slideOffset)
            {
                DrawerView = drawerView;
                SlideOffset = slideOffset;
            }

            /// <summary>The drawer that moved.</summary>
            public Android.Views.View DrawerView { get; }

            /// <summary>How far open it is, from 0 to 1.</summary>
            public float SlideOffset { get; }
        }
    }

    /// <summary>
    /// A layout that lets the user pull its content down to refresh it.
    /// </summary>
    public class SwipeRefreshLayout : ViewGroup
    {
        /// <summary>Creates the layout.</summary>
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        /// <summary>Creates the layout from layout attributes.</summary>
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Raised when the user pulls to refresh.</summary>
        public event EventHandler Refresh;

        /// <summary>Whether the refresh indicator is showing.</summary>
        public bool Refreshing { get; set; }

        /// <summary>The user's pull: shows the refresh indicator and raises <see cref="Refresh"/>.</summary>
        internal void Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The colour resource behind the refresh indicator.</summary>
        internal int ProgressBackgroundColorResource { get; private set; }

        /// <summary>
        /// Sets the colour resource behind the refresh indicator.
        /// </summary>
        public void SetProgressBackgroundColorSchemeResource(int colorRes)
        {
            ProgressBackgroundColorResource = colorRes;
        }
    }
}
