/*
 * Small helper types for the utilities: a holder for what an HTTP call returned, a Java-visible
 * object that routes getValue and setValue to C# delegates, and resource lookups that choose the
 * API for the running Android version. The color state list and drawable lookups use the Context
 * call from Lollipop on and fall back to the Resources call if it throws. The color lookup adds
 * the theme from Marshmallow on.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Graphics.Drawable;
using Android.Views;
using Java.Net;
using Uri = Android.Net.Uri;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Bundles what an HTTP call returned; ApplicationUpdaterService treats a false ActionStatus or
    /// a null DataRead as no page.
    /// </summary>
    internal class HttpActionResult
    {
        public readonly bool ActionStatus;
        public readonly HttpURLConnection ConnectionObject;
        public readonly string DataRead;

        public HttpActionResult(bool actionStatus, HttpURLConnection connectionObject, string dataRead)
        {
            this.ActionStatus = actionStatus;
            this.ConnectionObject = connectionObject;
            this.DataRead = dataRead;
        }
    }

    /// <summary>
    /// The Export attributes make getValue and setValue callable from Java under those exact names,
    /// so Java code can read and write an int through the two delegates given to the constructor.
    /// </summary>
    public class ValueExposer : Java.Lang.Object
    {
        private event OnGetValue _methodOnGetValue;
        private event OnSetValue _methodOnSetValue;

        public delegate int OnGetValue();
        public delegate void OnSetValue(int value);

        [Java.Interop.Export]
        public int getValue()
        {
            // Without a getter the value reads as 0; without a setter a written value is dropped.
            return this._methodOnGetValue?.Invoke() ?? 0;
        }

        [Java.Interop.Export]
        public void setValue(int value)
        {
            this._methodOnSetValue?.Invoke(value);
        }

        public ValueExposer(OnGetValue getter, OnSetValue setter)
        {
            this._methodOnGetValue = getter;
            this._methodOnSetValue = setter;
        }
    }

    internal static class VersionIndependantUtils
    {
        public static ColorStateList GetColorStateList(Context context, int resourceId)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                return context?.Resources.GetColorStateList(resourceId);
            }
            else
            {
                // If the Context call throws, the Resources lookup is used instead.
                try
                {
                    return context?.GetColorStateList(resourceId);
                }
                catch (Exception)
                {
                    return context?.Resources.GetColorStateList(resourceId);
                }
            }
        }

        public static Drawable GetDrawable(Context context, int resourceId)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                return context?.Resources.GetDrawable(resourceId);
            }
            else
            {
                try
                {
                    return context?.GetDrawable(resourceId);
                }
                catch (Exception)
                {
                    return context?.Resources.GetDrawable(resourceId);
                }
            }
        }

        public static Color GetColor(Context context, int resourceId)
        {
            // From Marshmallow on the color is resolved against the context's theme; a null
            // context yields black in both branches.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return context?.Resources.GetColor(resourceId) ?? Color.Black;
            }
            else
            {
                return context?.Resources.GetColor(resourceId, context.Theme) ?? Color.Black;
            }
        }

        public static void SetButtonTint(View button, ColorStateList tint)
        {
            if (button == null || tint == null) return;
            // The tint goes on the wrapped background drawable, which is then set back onto the
            // view.
            var wrapped = DrawableCompat.Wrap(button.Background);
            DrawableCompat.SetTintList(wrapped, tint);
            button.Background = wrapped;
        }
    }
}
