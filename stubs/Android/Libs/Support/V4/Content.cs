// Stands in for the Support V4 content helpers (ContextCompat, FileProvider, PermissionChecker).
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content
{
    /// <summary>
    /// Version-independent helpers for contexts.
    /// </summary>
    public class ContextCompat : Java.Lang.Object
    {
        /// <summary>
        /// Returns the drawable resource <paramref name="id"/>.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id)
        {
            return context.GetDrawable(id);
        }

        /// <summary>
        /// Returns the colour resource <paramref name="id"/> as ARGB.
        /// </summary>
        public static int GetColor(Context context, int id)
        {
            return context.Resources.GetColor(id);
        }

        /// <summary>
        /// Returns the app's files folder on each external storage (the primary one, then the SD card when in), creating it.
        /// </summary>
        public static Java.IO.File[] GetExternalFilesDirs(Context context, string type)
        {
            var root = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory, "Android/data/" + context.PackageName + "/files");
            var folder = type == null ? root : new Java.IO.File(root, type);
            folder.Mkdirs();
            if (!System.IO.Directory.Exists(Android.OS.StandInDevice.RemovableStorage))
            {
                return new[] { folder };
            }

            var card = new Java.IO.File(Android.OS.StandInDevice.RemovableStorage, "Android/data/" + context.PackageName + "/files" + (type == null ? "" : "/" + type));
            card.Mkdirs();
            return new[] { folder, card };
        }
    }

    /// <summary>
    /// Shares the app's files with other apps through content URIs.
    /// </summary>
    public class FileProvider : ContentProvider
    {
        /// <summary>
        /// Returns the content URI of <paramref name="file"/> under <paramref name="authority"/>.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var segments = file.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString);
            return Android.Net.Uri.Parse("content://" + authority + "/root/" + string.Join("/", segments));
        }
    }

    /// <summary>
    /// Checks permissions the way the platform's permission checker does.
    /// </summary>
    public sealed class PermissionChecker : Java.Lang.Object
    {
        /// <summary>The permission is granted.</summary>
        public const int PermissionGranted = 0;

        /// <summary>The permission is denied.</summary>
        public const int PermissionDenied = -1;

        /// <summary>
        /// Returns whether the app holds <paramref name="permission"/>.
        /// </summary>
        public static int CheckSelfPermission(Context context, string permission)
        {
            return context.CheckSelfPermission(permission) == Permission.Granted ? PermissionGranted : PermissionDenied;
        }
    }
}
