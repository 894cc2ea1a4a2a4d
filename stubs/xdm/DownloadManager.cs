// Working replacement of the xdm library: downloads over HTTP into files, with pause, resume and remove.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace xdm
{
    /// <summary>
    /// Downloads files on background tasks, each into a directory chosen by the app, and reports every change of a
    /// download through its events (raised on the download's thread, with a copy of the details).
    /// Downloads live as long as the process.
    /// </summary>
    public class DownloadManager
    {
        /// <summary>
        /// The values of <see cref="DownloadDetails.DownloadStatus"/>.
        /// </summary>
        public static class Status
        {
            /// <summary>Waiting to start (or for storage access).</summary>
            public const int Queued = 0;
            /// <summary>Paused by the app; the partial file is kept.</summary>
            public const int Paused = 1;
            /// <summary>Receiving data.</summary>
            public const int Ongoing = 2;
            /// <summary>The whole file is written.</summary>
            public const int Completed = 3;
            /// <summary>Ended by an error; see <see cref="OnDownloadErrorOccurred"/>.</summary>
            public const int Failed = 4;
            /// <summary>Not started because storage access was refused; can be resumed.</summary>
            public const int Stopped = 5;
        }

        /// <summary>
        /// Why a download failed.
        /// </summary>
        public class Exception : System.Exception
        {
            /// <summary>
            /// The kinds of failure.
            /// </summary>
            public enum Type
            {
                /// <summary>Anything else.</summary>
                Unknown,
                /// <summary>No route to the server, or the connection broke.</summary>
                Network,
                /// <summary>The server answered with an error status.</summary>
                Server,
                /// <summary>The file could not be written.</summary>
                Storage,
                /// <summary>The storage is full.</summary>
                NoMoreSpaceLeft
            }

            /// <summary>Makes a failure of the given kind.</summary>
            public Exception(Type reasonType, string message, System.Exception innerException = null)
                : base(message, innerException)
            {
                ReasonType = reasonType;
            }

            /// <summary>The kind of failure.</summary>
            public Type ReasonType { get; }
        }

        /// <summary>Handles a change of a download.</summary>
        public delegate void DownloadEventHandler(object sender, DownloadDetails downloadDetails);

        /// <summary>Handles the start of a transfer; <paramref name="totalSize"/> is 0 when unknown.</summary>
        public delegate void DownloadStartedEventHandler(object sender, DownloadDetails downloadDetails, long totalSize);

        /// <summary>Handles received data.</summary>
        public delegate void DownloadProgressEventHandler(object sender, DownloadDetails downloadDetails, long downloadedSize, long totalSize);

        /// <summary>Handles a failed download.</summary>
        public delegate void DownloadErrorEventHandler(object sender, DownloadDetails downloadDetails, Exception exception);

        /// <summary>
        /// One download and the transfer working on it.
        /// </summary>
        private class Entry
        {
            public DownloadDetails Details;
            public Uri Url;
            public string Directory;
            public CancellationTokenSource Cancellation;
            public Task Transfer = Task.CompletedTask;
        }

        private const int BufferSize = 81920;
        private static readonly TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(250);
        private const int MaximumRedirects = 10;

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            UseProxy = false,
            ConnectTimeout = TimeSpan.FromSeconds(10)
        })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly object _lock = new object();
        private readonly Dictionary<int, Entry> _entries = new Dictionary<int, Entry>();
        private readonly StoragePermissionsHandler _storagePermissions = new StoragePermissionsHandler();
        private DownloadManagerConfiguration _configuration;
        private int _lastId;

        private DownloadManager()
        {
        }

        /// <summary>The one download manager of the process.</summary>
        public static DownloadManager Instance { get; } = new DownloadManager();

        /// <summary>A download was queued.</summary>
        public event DownloadEventHandler OnDownloadAdded;
        /// <summary>A transfer began receiving the file.</summary>
        public event DownloadStartedEventHandler OnDownloadStarted;
        /// <summary>A download could not start because storage access was refused.</summary>
        public event DownloadEventHandler OnDownloadCancelled;
        /// <summary>A download failed.</summary>
        public event DownloadErrorEventHandler OnDownloadErrorOccurred;
        /// <summary>Data was received (at most about four times a second per download).</summary>
        public event DownloadProgressEventHandler OnDownloadProgressChanged;
        /// <summary>A download finished; the whole file is written.</summary>
        public event DownloadEventHandler OnDownloadCompleted;
        /// <summary>A download was removed.</summary>
        public event DownloadEventHandler OnDownloadRemoved;
        /// <summary>A download was paused.</summary>
        public event DownloadEventHandler OnDownloadStopped;
        /// <summary>A paused, stopped or failed download was queued again.</summary>
        public event DownloadEventHandler OnDownloadResumed;
        /// <summary><see cref="OpenFile"/> failed (the file is gone, or nothing can open it).</summary>
        public event EventHandler<System.Exception> OnOpenRequestError;

        /// <summary>
        /// Sets the context that opens files and the callback asked for storage access; a later call replaces them.
        /// </summary>
        public void Initialize(DownloadManagerConfiguration configuration)
        {
            lock (_lock)
            {
                _configuration = configuration;
            }
        }

        /// <summary>
        /// Queues the download of <paramref name="url"/> into <paramref name="directory"/>/<paramref name="fileName"/>
        /// (replacing a file of that name) and starts it; returns the new download's id.
        /// </summary>
        public int Download(string url, string directory, string fileName, string mimeType)
        {
            var filePath = Path.Combine(directory, fileName);
            lock (_lock)
            {
                var entry = new Entry
                {
                    Url = new Uri(url),
                    Directory = directory,
                    Details = new DownloadDetails
                    {
                        DownloadId = ++_lastId,
                        FileName = fileName,
                        MimeType = mimeType,
                        DownloadStatus = Status.Queued,
                        AddedTime = DateTime.Now,
                        FilePath = filePath,
                        ContentUri = global::Android.Net.Uri.FromFile(new Java.IO.File(filePath))
                    }
                };
                _entries.Add(entry.Details.DownloadId.Value, entry);
                OnDownloadAdded?.Invoke(this, entry.Details.Copy());
                Start(entry, false);
                return entry.Details.DownloadId.Value;
            }
        }

        /// <summary>
        /// Stops the transfer of a queued or ongoing download and keeps the partial file for <see cref="Resume"/>.
        /// </summary>
        public void Pause(int downloadId)
        {
            lock (_lock)
            {
                if (!_entries.TryGetValue(downloadId, out var entry)
                    || (entry.Details.DownloadStatus != Status.Queued && entry.Details.DownloadStatus != Status.Ongoing))
                {
                    return;
                }

                entry.Cancellation.Cancel();
                entry.Details.DownloadStatus = Status.Paused;
                OnDownloadStopped?.Invoke(this, entry.Details.Copy());
            }
        }

        /// <summary>
        /// Continues a paused, stopped or failed download from the end of its partial file (the whole file again when
        /// the server can't send a part).
        /// </summary>
        public void Resume(int downloadId)
        {
            lock (_lock)
            {
                if (!_entries.TryGetValue(downloadId, out var entry)
                    || (entry.Details.DownloadStatus != Status.Paused && entry.Details.DownloadStatus != Status.Stopped
                        && entry.Details.DownloadStatus != Status.Failed))
                {
                    return;
                }

                entry.Details.DownloadStatus = Status.Queued;
                OnDownloadResumed?.Invoke(this, entry.Details.Copy());
                Start(entry, true);
            }
        }

        /// <summary>
        /// Stops and forgets a download; the file is deleted unless the download had completed.
        /// </summary>
        public void Remove(int downloadId)
        {
            lock (_lock)
            {
                if (!_entries.Remove(downloadId, out var entry))
                {
                    return;
                }

                entry.Cancellation.Cancel();
                if (entry.Details.DownloadStatus != Status.Completed)
                {
                    var filePath = entry.Details.FilePath;
                    entry.Transfer.ContinueWith(_ => DeleteQuietly(filePath), TaskScheduler.Default);
                }

                OnDownloadRemoved?.Invoke(this, entry.Details.Copy());
            }
        }

        /// <summary>
        /// Every download not removed, by id (copies of their details).
        /// </summary>
        public Dictionary<int, DownloadDetails> GetAllDownloads()
        {
            lock (_lock)
            {
                return _entries.ToDictionary(pair => pair.Key, pair => pair.Value.Details.Copy());
            }
        }

        /// <summary>
        /// Asks the host to show the downloaded file (a view intent with its file URI and MIME type);
        /// raises <see cref="OnOpenRequestError"/> when that fails.
        /// </summary>
        public void OpenFile(DownloadDetails downloadDetails)
        {
            try
            {
                var context = _configuration?.Context;
                var filePath = downloadDetails.FilePath;

                if (filePath == null || !File.Exists(filePath))
                {
                    throw new FileNotFoundException($"Looks like the file '{downloadDetails.FileName}' no longer exists.", filePath);
                }

                if (context == null)
                {
                    throw new InvalidOperationException("The download manager has not been initialized.");
                }

                var intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(downloadDetails.ContentUri, downloadDetails.MimeType);
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                context.StartActivity(intent);
            }
            catch (System.Exception exception)
            {
                OnOpenRequestError?.Invoke(this, exception);
            }
        }

        /// <summary>
        /// Starts a new transfer for the entry, after the previous one has ended (so two never write the same file).
        /// Called with the lock held.
        /// </summary>
        private void Start(Entry entry, bool continuePartialFile)
        {
            var cancellation = new CancellationTokenSource();
            var previousTransfer = entry.Transfer;
            var callback = _configuration?.StoragePermissionsCallback;
            entry.Cancellation = cancellation;
            entry.Transfer = Task.Run(async () =>
            {
                await previousTransfer.ContinueWith(_ => { }, TaskScheduler.Default);
                await TransferAsync(entry, callback, continuePartialFile, cancellation.Token);
            });
        }

        private async Task TransferAsync(Entry entry, StoragePermissionsHandler.ICallback callback, bool continuePartialFile,
            CancellationToken token)
        {
            var filePath = entry.Details.FilePath;
            try
            {
                if (!await _storagePermissions.RequestAccessAsync(entry.Directory, callback, token))
                {
                    Change(entry, token, details => details.DownloadStatus = Status.Stopped,
                        copy => OnDownloadCancelled?.Invoke(this, copy));
                    return;
                }

                Directory.CreateDirectory(entry.Directory);
                var offset = continuePartialFile && File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
                using (var response = await GetAsync(entry.Url, offset, token))
                {
                    if (offset > 0 && response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        offset = 0;
                    }

                    var length = response.Content.Headers.ContentLength;
                    var totalSize = length.HasValue ? offset + length.Value : 0;
                    Change(entry, token, details =>
                    {
                        details.DownloadStatus = Status.Ongoing;
                        details.CurrentProgress.DownloadedSize = offset;
                        details.CurrentProgress.TotalSize = totalSize;
                    }, copy => OnDownloadStarted?.Invoke(this, copy, totalSize));

                    var downloadedSize = offset;
                    using (var source = await response.Content.ReadAsStreamAsync(token))
                    using (var target = new FileStream(filePath, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write,
                               FileShare.Read))
                    {
                        var buffer = new byte[BufferSize];
                        var lastReport = DateTime.UtcNow;
                        int read;
                        while ((read = await ReadAsync(source, buffer, token)) > 0)
                        {
                            await WriteAsync(target, buffer, read, token);
                            downloadedSize += read;
                            var reported = downloadedSize;
                            var isReportDue = DateTime.UtcNow - lastReport >= ProgressInterval;
                            if (isReportDue)
                            {
                                lastReport = DateTime.UtcNow;
                            }

                            Change(entry, token, details => details.CurrentProgress.DownloadedSize = reported,
                                isReportDue ? copy => OnDownloadProgressChanged?.Invoke(this, copy, reported, totalSize) : null);
                        }
                    }

                    if (totalSize > 0 && downloadedSize < totalSize)
                    {
                        throw new Exception(Exception.Type.Network, "The connection closed before the whole file arrived.");
                    }

                    Change(entry, token, details =>
                    {
                        details.CurrentProgress.DownloadedSize = downloadedSize;
                        details.CurrentProgress.TotalSize = downloadedSize;
                    }, copy => OnDownloadProgressChanged?.Invoke(this, copy, downloadedSize, downloadedSize));
                    Change(entry, token, details => details.DownloadStatus = Status.Completed,
                        copy => OnDownloadCompleted?.Invoke(this, copy));
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Paused or removed: the status and the event were already set by Pause or Remove.
            }
            catch (System.Exception exception)
            {
                var failure = exception as Exception ?? new Exception(ReasonOf(exception), exception.Message, exception);
                Change(entry, token, details => details.DownloadStatus = Status.Failed,
                    copy => OnDownloadErrorOccurred?.Invoke(this, copy, failure));
            }
        }

        /// <summary>
        /// GETs the URL (from byte <paramref name="offset"/> on, when above 0), following redirects through the
        /// device's network setting; returns a successful response whose body is not yet read.
        /// </summary>
        private static async Task<HttpResponseMessage> GetAsync(Uri url, long offset, CancellationToken token)
        {
            for (var redirects = 0; ; redirects++)
            {
                var mapped = Java.Net.StandInHosts.Map(url.ToString())
                    ?? throw new HttpRequestException($"No network: the device can't reach {url.GetLeftPart(UriPartial.Authority)}.");
                var request = new HttpRequestMessage(HttpMethod.Get, mapped);
                if (offset > 0)
                {
                    request.Headers.Range = new RangeHeaderValue(offset, null);
                }

                HttpResponseMessage response;
                try
                {
                    response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                }
                catch (HttpRequestException exception)
                {
                    throw new Exception(Exception.Type.Network, exception.Message, exception);
                }

                var status = (int)response.StatusCode;
                if (status >= 300 && status < 400 && response.Headers.Location != null && redirects < MaximumRedirects)
                {
                    url = new Uri(url, response.Headers.Location);
                    response.Dispose();
                    continue;
                }

                if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && offset > 0)
                {
                    // The partial file can't be continued: start again from the beginning.
                    response.Dispose();
                    offset = 0;
                    continue;
                }

                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    throw new Exception(Exception.Type.Server, $"The server answered {status} for {url}.");
                }

                return response;
            }
        }

        private static async Task<int> ReadAsync(Stream source, byte[] buffer, CancellationToken token)
        {
            try
            {
                return await source.ReadAsync(buffer, 0, buffer.Length, token);
            }
            catch (IOException exception)
            {
                throw new Exception(Exception.Type.Network, exception.Message, exception);
            }
        }

        private static async Task WriteAsync(Stream target, byte[] buffer, int count, CancellationToken token)
        {
            try
            {
                await target.WriteAsync(buffer, 0, count, token);
            }
            catch (IOException exception) when (IsDiskFull(exception))
            {
                throw new Exception(Exception.Type.NoMoreSpaceLeft, exception.Message, exception);
            }
        }

        /// <summary>
        /// Applies a change to the download's details and raises its event (when given) with a copy, unless the
        /// transfer was paused or removed meanwhile.
        /// </summary>
        private void Change(Entry entry, CancellationToken token, Action<DownloadDetails> change, Action<DownloadDetails> raise)
        {
            lock (_lock)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                change(entry.Details);
                raise?.Invoke(entry.Details.Copy());
            }
        }

        private static Exception.Type ReasonOf(System.Exception exception)
        {
            switch (exception)
            {
                case IOException io when IsDiskFull(io):
                    return Exception.Type.NoMoreSpaceLeft;
                case IOException _:
                case UnauthorizedAccessException _:
                    return Exception.Type.Storage;
                case HttpRequestException _:
                    return Exception.Type.Network;
                default:
                    return Exception.Type.Unknown;
            }
        }

        /// <summary>
        /// True for "no space left on device" (errno 28 on Linux; ERROR_DISK_FULL or ERROR_HANDLE_DISK_FULL on Windows).
        /// </summary>
        private static bool IsDiskFull(IOException exception)
        {
            return exception.HResult == 28
                   || exception.HResult == unchecked((int)0x80070070)
                   || exception.HResult == unchecked((int)0x80070027);
        }

        private static void DeleteQuietly(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (System.Exception)
            {
                // A file that can't be deleted stays; the download is gone either way.
            }
        }
    }
}
