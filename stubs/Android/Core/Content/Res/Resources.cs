// Stands in for Mono.Android's Android.Content.Res: Resources, AssetManager, ColorStateList and TypedArray.
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources. Values from the resource files come with the host's resource model
    /// (a later step); until then strings are empty and drawables null.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// The resources of the stand-in app.
        /// </summary>
        internal static readonly Resources Device = new Resources();

        private Resources()
        {
            DeviceTheme = new Theme();
        }

        /// <summary>
        /// The screen's metrics.
        /// </summary>
        public DisplayMetrics DisplayMetrics => DisplayMetrics.ForDevice();

        /// <summary>
        /// The default theme.
        /// </summary>
        internal Theme DeviceTheme { get; }

        /// <summary>
        /// A colour resource.
        /// </summary>
        public Color GetColor(int id)
        {
            return default;
        }

        /// <summary>
        /// A colour resource for a theme.
        /// </summary>
        public Color GetColor(int id, Theme theme)
        {
            return default;
        }

        /// <summary>
        /// A colour state list resource.
        /// </summary>
        public ColorStateList GetColorStateList(int id)
        {
            return new ColorStateList();
        }

        /// <summary>
        /// A drawable resource.
        /// </summary>
        public Drawable GetDrawable(int id)
        {
            return null;
        }

        /// <summary>
        /// A bool resource.
        /// </summary>
        public bool GetBoolean(int id)
        {
            return false;
        }

        /// <summary>
        /// A string resource.
        /// </summary>
        public string GetString(int id)
        {
            return string.Empty;
        }

        /// <summary>
        /// A string array resource.
        /// </summary>
        public string[] GetStringArray(int id)
        {
            return Array.Empty<string>();
        }

        /// <summary>
        /// A set of style values.
        /// </summary>
        public sealed class Theme : Java.Lang.Object
        {
            internal Theme()
            {
            }
        }
    }

    /// <summary>
    /// Access to the app's asset files.
    /// </summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        /// <summary>
        /// The assets of the stand-in app.
        /// </summary>
        internal static readonly AssetManager Device = new AssetManager();

        private AssetManager()
        {
        }
    }

    /// <summary>
    /// Colours for view states.
    /// </summary>
    public class ColorStateList : Java.Lang.Object
    {
        internal ColorStateList()
        {
        }

        internal ColorStateList(Color color)
        {
            DefaultColor = color;
        }

        /// <summary>
        /// The colour for the default state.
        /// </summary>
        internal Color DefaultColor { get; }

        /// <summary>
        /// A list with one colour for every state.
        /// </summary>
        public static ColorStateList ValueOf(Color color)
        {
            return new ColorStateList(color);
        }
    }

    /// <summary>
    /// Values of styled attributes.
    /// </summary>
    public class TypedArray : Java.Lang.Object
    {
        internal TypedArray()
        {
        }

        /// <summary>
        /// The drawable at an index, or null.
        /// </summary>
        public Drawable GetDrawable(int index)
        {
            return null;
        }

        /// <summary>
        /// Gives the array back for reuse.
        /// </summary>
        public void Recycle()
        {
        }
    }
}
