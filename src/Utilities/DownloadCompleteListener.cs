using System.Collections.Generic;
using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Remembers the downloads the user asked to open once they are done (by the built-in xdm download manager or by
    /// the system download manager), collects them as they complete, and tells the callback each time one does.
    /// </summary>
    public static class DownloadCompleteListener
    {
        /// <summary>
        /// A completed download that is waiting to be opened.
        /// </summary>
        public class CompletedDownload
        {
            /// <summary>The xdm details, for a download of the built-in manager; null for the system one.</summary>
            public xdm.DownloadDetails DownloadDetails { get; set; }

            /// <summary>Where the downloaded file is.</summary>
            public global::Android.Net.Uri DownloadedContentUri { get; set; }

            /// <summary>The MIME type of the downloaded file.</summary>
            public string DownloadedFileMimeType { get; set; }
        }

        private static readonly object Lock = new object();
        private static readonly HashSet<int> ExpectedInternalDownloads = new HashSet<int>();
        private static readonly HashSet<long> ExpectedSystemDownloads = new HashSet<long>();
        private static readonly List<CompletedDownload> CompletedDownloads = new List<CompletedDownload>();
        private static IDownloadCompleteCallback _callback;

        /// <summary>
        /// Sets who is told about completed downloads; when some are already waiting, it is told at once.
        /// </summary>
        public static void SetCallback(IDownloadCompleteCallback callback)
        {
            bool hasWaitingDownloads;
            lock (Lock)
            {
                _callback = callback;
                hasWaitingDownloads = CompletedDownloads.Any();
            }

            if (hasWaitingDownloads)
            {
                callback?.OnDownloadsCompleted();
            }
        }

        /// <summary>
        /// Stops telling anyone; completed downloads are still collected.
        /// </summary>
        public static void UninstallCallback()
        {
            lock (Lock)
            {
                _callback = null;
            }
        }

        /// <summary>
        /// Listens for the downloads the built-in (xdm) download manager completes. Calling it again changes nothing.
        /// </summary>
        public static void AttachInternalDownloadManagerCallback()
        {
            xdm.DownloadManager.Instance.OnDownloadCompleted -= InternalDownloadManager_OnDownloadCompleted;
            xdm.DownloadManager.Instance.OnDownloadCompleted += InternalDownloadManager_OnDownloadCompleted;
        }

        /// <summary>
        /// Marks a download of the built-in download manager to be opened once it completes.
        /// </summary>
        public static void ExpectDownloadViaTheInternalDownloadManager(int downloadId)
        {
            lock (Lock)
            {
                ExpectedInternalDownloads.Add(downloadId);
            }
        }

        /// <summary>
        /// Marks a download of the system download manager to be opened once it completes.
        /// </summary>
        public static void ExpectDownload(long downloadId)
        {
            lock (Lock)
            {
                ExpectedSystemDownloads.Add(downloadId);
            }
        }

        /// <summary>
        /// Called when the system download manager reports a completed download (its DOWNLOAD_COMPLETE broadcast),
        /// with where the file is and its MIME type; only expected downloads are kept.
        /// </summary>
        public static void OnSystemDownloadCompleted(long downloadId, global::Android.Net.Uri contentUri, string mimeType)
        {
            lock (Lock)
            {
                if (!ExpectedSystemDownloads.Remove(downloadId))
                {
                    return;
                }
            }

            Record(new CompletedDownload { DownloadedContentUri = contentUri, DownloadedFileMimeType = mimeType });
        }

        /// <summary>
        /// The completed downloads waiting to be opened, oldest first; they are no longer waiting afterwards.
        /// </summary>
        public static List<CompletedDownload> ConsumeDownloadDetails()
        {
            lock (Lock)
            {
                var completedDownloads = CompletedDownloads.ToList();
                CompletedDownloads.Clear();
                return completedDownloads;
            }
        }

        /// <summary>
        /// How many completed downloads are waiting to be opened.
        /// </summary>
        public static int GetUnconsumedDownloadDetailCount()
        {
            lock (Lock)
            {
                return CompletedDownloads.Count;
            }
        }

        private static void InternalDownloadManager_OnDownloadCompleted(object sender, xdm.DownloadDetails downloadDetails)
        {
            lock (Lock)
            {
                if (!downloadDetails.DownloadId.HasValue || !ExpectedInternalDownloads.Remove(downloadDetails.DownloadId.Value))
                {
                    return;
                }
            }

            Record(new CompletedDownload
            {
                DownloadDetails = downloadDetails,
                DownloadedContentUri = downloadDetails.ContentUri,
                DownloadedFileMimeType = downloadDetails.MimeType
            });
        }

        private static void Record(CompletedDownload completedDownload)
        {
            IDownloadCompleteCallback callback;
            lock (Lock)
            {
                CompletedDownloads.Add(completedDownload);
                callback = _callback;
            }

            callback?.OnDownloadsCompleted();
        }
    }

    /// <summary>
    /// Receives the system download manager's DOWNLOAD_COMPLETE broadcast (declared in the manifest) and reports the
    /// download to <see cref="DownloadCompleteListener"/>.
    /// </summary>
    public class DownloadCompleteReceiver : global::Android.Content.BroadcastReceiver
    {
        /// <summary>Reports a successful download with its file URI and MIME type (a failed one has no file).</summary>
        public override void OnReceive(global::Android.Content.Context context, global::Android.Content.Intent intent)
        {
            var downloadId = intent.GetLongExtra(global::Android.App.DownloadManager.ExtraDownloadId, -1);
            var downloadManager = (global::Android.App.DownloadManager)context.GetSystemService(global::Android.Content.Context.DownloadService);
            var contentUri = downloadManager.GetUriForDownloadedFile(downloadId);
            if (contentUri != null)
            {
                DownloadCompleteListener.OnSystemDownloadCompleted(downloadId, contentUri, downloadManager.GetMimeTypeForDownloadedFile(downloadId));
            }
        }
    }
}
