// Working replacement of the xdm library: the details of one download.
using System;

namespace xdm
{
    /// <summary>
    /// The state of one download: its id, file, status (a <see cref="DownloadManager.Status"/> value) and progress.
    /// Two details are equal when they have the same <see cref="DownloadId"/>.
    /// </summary>
    public class DownloadDetails
    {
        /// <summary>
        /// Bytes received so far and the expected size of a download.
        /// </summary>
        public class ProgressDetails
        {
            /// <summary>Bytes written to the file so far.</summary>
            public long DownloadedSize { get; internal set; }

            /// <summary>The full size in bytes, or 0 while it is unknown.</summary>
            public long TotalSize { get; internal set; }

            /// <summary>
            /// The progress in percent (0 to 100); 0 while the full size is unknown.
            /// </summary>
            public double GetProgress()
            {
                if (TotalSize <= 0)
                {
                    return 0;
                }

                return Math.Min(100.0, DownloadedSize * 100.0 / TotalSize);
            }
        }

        /// <summary>The id given by <see cref="DownloadManager.Download"/>.</summary>
        public int? DownloadId { get; internal set; }

        /// <summary>The name of the file in the download directory.</summary>
        public string FileName { get; internal set; }

        /// <summary>The MIME type given when the download was queued.</summary>
        public string MimeType { get; internal set; }

        /// <summary>
        /// A <see cref="DownloadManager.Status"/> value: 0 queued, 1 paused, 2 ongoing, 3 completed, 4 failed, 5 stopped.
        /// </summary>
        public int DownloadStatus { get; internal set; }

        /// <summary>When the download was queued.</summary>
        public DateTime AddedTime { get; internal set; }

        /// <summary>Bytes received and expected.</summary>
        public ProgressDetails CurrentProgress { get; internal set; } = new ProgressDetails();

        /// <summary>The file URI of the downloaded file.</summary>
        public global::Android.Net.Uri ContentUri { get; internal set; }

        /// <summary>The full path of the file on this device.</summary>
        internal string FilePath { get; set; }

        /// <summary>
        /// Copies every value of <paramref name="details"/> into these details.
        /// </summary>
        public void Update(DownloadDetails details)
        {
            if (details == null || ReferenceEquals(details, this))
            {
                return;
            }

            DownloadId = details.DownloadId;
            FileName = details.FileName;
            MimeType = details.MimeType;
            DownloadStatus = details.DownloadStatus;
            AddedTime = details.AddedTime;
            CurrentProgress = new ProgressDetails
            {
                DownloadedSize = details.CurrentProgress.DownloadedSize,
                TotalSize = details.CurrentProgress.TotalSize
            };
            ContentUri = details.ContentUri;
            FilePath = details.FilePath;
        }

        /// <summary>
        /// A copy of these details, handed to event handlers so they never see later changes half made.
        /// </summary>
        internal DownloadDetails Copy()
        {
            var copy = new DownloadDetails();
            copy.Update(this);
            return copy;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is DownloadDetails other && other.DownloadId == DownloadId;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return DownloadId.GetHashCode();
        }
    }
}
