/*
 * Tracks one download. The identity and location fields are stored through SQLite, while progress,
 * selection and status are marked ignored and live only in memory. Update copies that in-memory
 * state from another instance, and MarkAsCompleted persists completion through the download cache.
 */
using Android.Runtime;
using Java.IO;
using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using SQLite;
using System;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    [global::Android.Runtime.Preserve]
    public class Download : Java.Lang.Object
    {
        public enum Status
        {
            NotDownloading,
            WaitingToStart,
            Downloading,
            Completed
        }

        public int DownloadId { get; set; }

        public string FileName { get; set; }

        public string DownloadDirectoryLocation { get; set; }

        public bool Completed { get; set; }

        /// <summary>
        /// Bytes received so far; GetProgress divides this by TotalSize.
        /// </summary>
        [SQLite.Ignore]
        public long Downloaded { get; set; }

        [SQLite.Ignore]
        public long TotalSize { get; set; }

        [SQLite.Ignore]
        public bool IsSelected { get; set; }

        [SQLite.Ignore]
        public Status DownloadStatus { get; set; }

        public Download()
        {
            IsSelected = false;
            DownloadId = 0;
            FileName = null;
            DownloadDirectoryLocation = null;
            Downloaded = 0;
            TotalSize = 0;
            Completed = false;
            DownloadStatus = Status.NotDownloading;
        }

        public Download(int downloadId, string fileName, string downloadDirectory)
        {
            IsSelected = false;
            DownloadId = downloadId;
            FileName = fileName;
            DownloadDirectoryLocation = downloadDirectory;
            Downloaded = 0;
            TotalSize = 0;
            Completed = false;
            DownloadStatus = Status.NotDownloading;
        }

        /// <summary>
        /// Returns a fraction, not a percent: 512 of 2048 bytes gives 0.25. While TotalSize is
        /// still 0, the double division yields NaN or infinity instead of throwing.
        /// </summary>
        public double GetProgress()
        {
            return ((double)this.Downloaded) / TotalSize;
        }

        /// <summary>
        /// Hashes by DownloadId alone, so instances with the same id share a hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.DownloadId;
        }

        /// <summary>
        /// Copies only progress and status; the id, file name and directory stay as they were.
        /// </summary>
        public void Update(Download item)
        {
            DownloadStatus = item.DownloadStatus;
            Downloaded = item.Downloaded;
            TotalSize = item.TotalSize;
            Completed = item.Completed;
        }

        public void MarkAsCompleted()
        {
            // Both the status enum and the stored Completed flag are set before recording, so the
            // saved row reflects completion.
            DownloadStatus = Status.Completed;
            
            Completed = true;
            DownloadCache.GetInstance().RecordOnDatabase(this);
        }
    }
}
