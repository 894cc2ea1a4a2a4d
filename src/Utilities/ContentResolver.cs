/*
 * Derives a display name and a MIME type from an Android Uri. Content URIs are answered by the
 * app's content resolver, and other URIs by their path or file extension.
 */
using Android.Net;
using Android.Webkit;
using Java.IO;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    class ContentResolver
    {
        public static string GetContentPath(Uri uri)
        {
            if (uri.Scheme == "file")
            {
                // Only the last path segment is returned, not the full path: a path of
                // /sdcard/Download/a.mp4 gives a.mp4.
                return new Java.IO.File(uri.Path).Name;
            }
            else if (uri.Scheme == "content")
            {
                var context = Utilities.GetContext();
                using (var cursor = context.ContentResolver.Query(uri, null, null, null, null))
                {
                    // A null or empty cursor falls through to the final return null. Otherwise the
                    // name is read from the first row's _display_name column.
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        return cursor.GetString(cursor.GetColumnIndex("_display_name"));
                    }
                }
            }

            // Also reached for any scheme other than file or content.
            return null;
        }

        public static string GetMimeType(Uri uri)
        {
            if (uri.Scheme == "content")
            {
                var resolver = Utilities.GetContext().ApplicationContext.ContentResolver;
                return resolver.GetType(uri);
            }
            else
            {
                var extension = MimeTypeMap.GetFileExtensionFromUrl(uri.ToString());
                // The extension is lowercased before the lookup, so MP4 is looked up as mp4.
                return MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.ToLower());
            }
        }
    }
}
