// Stands in for the Support V4 DocumentFile.
using Android.Content;

namespace Android.Support.V4.Provider
{
    /// <summary>
    /// A file or folder reached either as a plain file or through a document tree URI.
    /// </summary>
    public abstract class DocumentFile : Java.Lang.Object
    {
        /// <summary>
        /// Returns the document for a plain file.
        /// </summary>
        public static DocumentFile FromFile(Java.IO.File file)
        {
            return new RawDocumentFile(file);
        }

        /// <summary>
        /// Returns the document for the root of a granted document tree.
        /// </summary>
        public static DocumentFile FromTreeUri(Context context, Android.Net.Uri treeUri)
        {
            return new TreeDocumentFile(context, treeUri);
        }

        /// <summary>
        /// A document backed by a plain file.
        /// </summary>
        internal sealed class RawDocumentFile : DocumentFile
        {
            public RawDocumentFile(Java.IO.File file)
            {
                File = file;
            }

            public Java.IO.File File { get; }
        }

        /// <summary>
        /// A document backed by a tree URI.
        /// </summary>
        internal sealed class TreeDocumentFile : DocumentFile
        {
            public TreeDocumentFile(Context context, Android.Net.Uri uri)
            {
                Context = context;
                Uri = uri;
            }

            public Context Context { get; }

            public Android.Net.Uri Uri { get; }
        }
    }
}
