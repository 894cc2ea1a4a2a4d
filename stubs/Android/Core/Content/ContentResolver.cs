// Stands in for Mono.Android's Android.Content.ContentResolver, ContentProvider and BroadcastReceiver.
using System.IO;
using Android.Database;

namespace Android.Content
{
    /// <summary>
    /// Access to content by URI. The stand-in resolves file: URIs and the external storage's documents provider
    /// (content://com.android.externalstorage.documents/document/primary:PATH, as the system's file picker hands out).
    /// </summary>
    public abstract class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// The content: scheme.
        /// </summary>
        public const string SchemeContent = "content";

        /// <summary>
        /// The resolver of the stand-in device.
        /// </summary>
        internal static readonly ContentResolver Device = new StandInContentResolver();

        private protected ContentResolver()
        {
        }

        /// <summary>
        /// Rows about the content: for a file: URI one row with _display_name and _size; null otherwise.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string path = FilePath(uri);
            if (path == null || !System.IO.File.Exists(path))
            {
                return null;
            }

            var row = new System.Collections.Generic.Dictionary<string, string>
            {
                ["_display_name"] = System.IO.Path.GetFileName(path),
                ["_size"] = new FileInfo(path).Length.ToString(System.Globalization.CultureInfo.InvariantCulture)
            };
            return new RowCursor(projection ?? new[] { "_display_name", "_size" }, row);
        }

        /// <summary>
        /// Opens the content for reading.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            string path = FilePath(uri);
            if (path == null)
            {
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            }

            try
            {
                return new FileStream(path, FileMode.Open, FileAccess.Read);
            }
            catch (System.Exception exception) when (exception is System.IO.IOException || exception is System.UnauthorizedAccessException)
            {
                throw new Java.IO.FileNotFoundException(path + ": " + exception.Message);
            }
        }

        /// <summary>
        /// The MIME type a provider reports for the content (null: no provider).
        /// </summary>
        public string GetType(Android.Net.Uri uri)
        {
            return null;
        }

        /// <summary>
        /// Keeps access to a URI across restarts (nothing to do on the stand-in).
        /// </summary>
        public void TakePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        private static string FilePath(Android.Net.Uri uri)
        {
            const string Documents = "content://com.android.externalstorage.documents/document/";
            string text = uri?.ToString() ?? string.Empty;
            if (text.StartsWith(Documents, System.StringComparison.Ordinal))
            {
                string document = System.Uri.UnescapeDataString(text.Substring(Documents.Length));
                return document.StartsWith("primary:", System.StringComparison.Ordinal)
                    ? System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, document.Substring(8))
                    : null;
            }

            return uri != null && uri.Scheme == "file" ? uri.Path : null;
        }
    }

    /// <summary>
    /// The content resolver of the stand-in device.
    /// </summary>
    internal sealed class StandInContentResolver : ContentResolver
    {
    }

    /// <summary>
    /// A component that serves content to other apps.
    /// </summary>
    public abstract class ContentProvider : Java.Lang.Object
    {
        /// <summary>
        /// Creates a provider.
        /// </summary>
        protected ContentProvider()
        {
        }
    }

    /// <summary>
    /// A component that receives broadcast intents.
    /// </summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        /// <summary>
        /// Creates a receiver.
        /// </summary>
        protected BroadcastReceiver()
        {
        }

        /// <summary>
        /// A broadcast intent was received.
        /// </summary>
        public abstract void OnReceive(Context context, Intent intent);
    }
}
