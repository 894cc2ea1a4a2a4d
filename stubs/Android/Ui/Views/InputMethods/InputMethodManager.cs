// Stand-in for Android.Views.InputMethods (Mono.Android): the soft keyboard service.
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
    /// <summary>
    /// Shows and hides the soft keyboard. The host hands it out as a system service.
    /// </summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Creates the service (the host makes it).</summary>
        internal InputMethodManager()
        {
        }

        /// <summary>Shows the keyboard for the view; returns whether it was shown.</summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            return view != null;
        }

        /// <summary>Hides the keyboard of the window; returns whether it was hidden.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }
    }

    /// <summary>Flags for ShowSoftInput.</summary>
    [Flags]
    public enum ShowFlags
    {
        Forced = 2,
    }

    /// <summary>Flags for HideSoftInputFromWindow.</summary>
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
    }
}
