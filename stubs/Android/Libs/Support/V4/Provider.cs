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
            return new PlainDocumentFile();
        }

        /// <summary>
        /// Returns the document for the root of a granted document tree.
        /// </summary>
        public static DocumentFile FromTreeUri(Context context, Android.Net.Uri treeUri)
        {
            return new PlainDocumentFile();
        }

        /// <summary>
        /// The document both factories return; nothing reads what it was made from, so it keeps nothing.
        /// </summary>
        private sealed class PlainDocumentFile : DocumentFile
        {
        }
    }
}
