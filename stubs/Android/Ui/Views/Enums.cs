// Stand-in for the enums of Android.Views (Mono.Android) that the app names.
using System;

namespace Android.Views
{
    /// <summary>Whether a view is shown and takes space.</summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    /// <summary>Where content sits inside its space.</summary>
    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        CenterVertical = 16,
        Center = 17,
        Start = 8388611,
    }

    /// <summary>Direction of a focus search or full scroll.</summary>
    public enum FocusSearchDirection
    {
        Left = 17,
    }

    /// <summary>Key codes.</summary>
    public enum Keycode
    {
        Back = 4,
    }

    /// <summary>Whether a key went down or up.</summary>
    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    /// <summary>A key going down or up.</summary>
    public class KeyEvent : Java.Lang.Object
    {
        /// <summary>Creates the event of a key going down or up.</summary>
        public KeyEvent(KeyEventActions action)
        {
            Action = action;
        }

        /// <summary>Whether the key went down or up.</summary>
        public KeyEventActions Action { get; }
    }

    /// <summary>How a view is rendered.</summary>
    public enum LayerType
    {
        Software = 1,
        Hardware = 2,
    }

    /// <summary>Mode part of a measure spec.</summary>
    public enum MeasureSpecMode
    {
        Unspecified = 0,
        AtMost = unchecked((int)0x80000000),
    }

    /// <summary>How a window reacts to the soft keyboard.</summary>
    [Flags]
    public enum SoftInput
    {
        StateVisible = 4,
        AdjustPan = 32,
    }

    /// <summary>Optional window features.</summary>
    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    /// <summary>Window flags.</summary>
    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }
}
