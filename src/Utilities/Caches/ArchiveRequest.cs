/*
 * Holds one archive request as a row in the ArchiveRequest SQLite table, keyed by RequestId, plus
 * a Status that lives only in memory.
 */
using SQLite;
using Android.Runtime;
using Java.Lang;
using Humanizer;
using Humanizer.Localisation;
using Android.Webkit;
using Java.Interop;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    [Register("putio.client.android.code.classes.entities.ArchiveRequest")]
    class ArchiveRequest
    {
        [PrimaryKey]
        public long RequestId { get; set; }
        public string FileName { get; set; }
        public long ParentDirectoryId { get; set; }
        /// <summary>
        /// Nullable, so a request may have no source file reference.
        /// </summary>
        public long? SourceFileReference { get; set; }

        /// <summary>
        /// [Ignore] keeps Status out of the table, so it is neither stored nor read back.
        /// </summary>
        [Ignore]
        public string Status { get; set; }

        public ArchiveRequest()
        {
            RequestId = 0;
            FileName = "";
            ParentDirectoryId = 0;
            Status = "Unknown";
        }
    }
}
