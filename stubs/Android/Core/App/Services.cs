// Stands in for Mono.Android's Android.App system services: notifications, downloads, alarms and pending intents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;

namespace Android.App
{
    /// <summary>
    /// Flags of a notification.
    /// </summary>
    [Flags]
    public enum NotificationFlags
    {
        OngoingEvent = 0x2,
        AutoCancel = 0x10,
        NoClear = 0x20
    }

    /// <summary>
    /// Importance of a notification channel.
    /// </summary>
    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    /// <summary>
    /// Flags of a pending intent.
    /// </summary>
    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000
    }

    /// <summary>
    /// Kinds of alarms.
    /// </summary>
    public enum AlarmType
    {
        ElapsedRealtimeWakeup = 2
    }

    /// <summary>
    /// When the download manager shows a notification.
    /// </summary>
    public enum DownloadVisibility
    {
        VisibleNotifyCompleted = 1
    }

    /// <summary>
    /// A notification.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        /// <summary>
        /// The intent started when the notification is tapped.
        /// </summary>
        public PendingIntent ContentIntent;

        /// <summary>
        /// The notification's flags.
        /// </summary>
        public NotificationFlags Flags;

        /// <summary>
        /// The title the builder gave.
        /// </summary>
        internal string Title;

        /// <summary>
        /// The text the builder gave.
        /// </summary>
        internal string Text;

        /// <summary>
        /// Creates an empty notification (builders fill it).
        /// </summary>
        public Notification()
        {
        }
    }

    /// <summary>
    /// A channel notifications are posted to.
    /// </summary>
    public sealed class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// A channel with an id, a user-visible name and an importance.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    /// <summary>
    /// The notification service: each notification posted goes to the host's list.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager()
        {
        }

        /// <summary>
        /// Posts or replaces a notification.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Host.AddNotification(notification.Title + ": " + notification.Text);
        }

        /// <summary>
        /// Removes a notification.
        /// </summary>
        public void Cancel(int id)
        {
        }

        /// <summary>
        /// Creates or updates a channel.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }

    /// <summary>
    /// An intent to be started later on the app's behalf.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent()
        {
        }

        /// <summary>
        /// A pending intent that starts an activity.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent();
        }
    }

    /// <summary>
    /// The alarm service (the stand-in neither keeps nor fires the alarms set).
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        internal AlarmManager()
        {
        }

        /// <summary>
        /// Sets an alarm.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
        }
    }

    /// <summary>
    /// The system download service: downloads each request into its destination file on a background task (through
    /// the device's network setting), then shows its notification and broadcasts DOWNLOAD_COMPLETE.
    /// </summary>
    public class DownloadManager : Java.Lang.Object
    {
        /// <summary>The broadcast sent when a download ends.</summary>
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";

        /// <summary>The extra of <see cref="ActionDownloadComplete"/> holding the download's id.</summary>
        public const string ExtraDownloadId = "extra_download_id";

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseProxy = false });
        private readonly List<Request> _requests = new List<Request>();

        internal DownloadManager()
        {
        }

        /// <summary>
        /// Enqueues a download and starts it; returns its id.
        /// </summary>
        public long Enqueue(Request request)
        {
            long id;
            lock (_requests)
            {
                _requests.Add(request);
                id = _requests.Count;
            }

            var mark = Host.TrackRequest();
            Task.Run(async () =>
            {
                using (mark)
                {
                    await DownloadAsync(id, request);
                }
            });
            return id;
        }

        /// <summary>
        /// The URI of a successfully downloaded file, or null.
        /// </summary>
        public Android.Net.Uri GetUriForDownloadedFile(long id)
        {
            var request = Find(id);
            return request?.Succeeded == true ? request.DestinationUri : null;
        }

        /// <summary>
        /// The MIME type the server gave a successfully downloaded file, or null.
        /// </summary>
        public string GetMimeTypeForDownloadedFile(long id)
        {
            var request = Find(id);
            return request?.Succeeded == true ? request.MimeType : null;
        }

        private Request Find(long id)
        {
            lock (_requests)
            {
                return id >= 1 && id <= _requests.Count ? _requests[(int)id - 1] : null;
            }
        }

        private static async Task DownloadAsync(long id, Request request)
        {
            string name = request.DestinationUri.LastPathSegment;
            try
            {
                var url = new System.Uri(request.Uri.ToString());
                for (var redirects = 0; ; redirects++)
                {
                    var mapped = Java.Net.StandInHosts.Map(url.ToString()) ?? throw new HttpRequestException("No network for " + url);
                    using (var response = await Client.GetAsync(mapped, HttpCompletionOption.ResponseHeadersRead))
                    {
                        if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null && redirects < 10)
                        {
                            url = new System.Uri(url, response.Headers.Location);
                            continue;
                        }

                        response.EnsureSuccessStatusCode();
                        var path = request.DestinationUri.Path;
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (var file = File.Create(path))
                        {
                            await response.Content.CopyToAsync(file);
                        }

                        request.MimeType = response.Content.Headers.ContentType?.MediaType;
                        request.Succeeded = true;
                        break;
                    }
                }
            }
            catch (System.Exception)
            {
                // A failed download only shows as failed in the system's notification.
            }

            if (request.NotificationVisibility == DownloadVisibility.VisibleNotifyCompleted)
            {
                Host.AddNotification(name + ": " + (request.Succeeded ? "Download complete." : "Download unsuccessful."));
            }

            var intent = new Intent(ActionDownloadComplete);
            intent.PutExtra(ExtraDownloadId, id);
            Host.SendBroadcast(intent);
        }

        /// <summary>
        /// A download request.
        /// </summary>
        public class Request : Java.Lang.Object
        {
            /// <summary>
            /// A request to download <paramref name="uri"/>.
            /// </summary>
            public Request(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            /// <summary>
            /// What to download.
            /// </summary>
            internal Android.Net.Uri Uri { get; }

            /// <summary>
            /// Where to save it.
            /// </summary>
            internal Android.Net.Uri DestinationUri { get; private set; }

            /// <summary>
            /// When to show a notification.
            /// </summary>
            internal DownloadVisibility NotificationVisibility { get; private set; }

            /// <summary>
            /// The MIME type the server gave, once downloaded.
            /// </summary>
            internal string MimeType { get; set; }

            /// <summary>
            /// Whether the whole file was downloaded.
            /// </summary>
            internal bool Succeeded { get; set; }

            /// <summary>
            /// Sets where the file is saved.
            /// </summary>
            public Request SetDestinationUri(Android.Net.Uri uri)
            {
                DestinationUri = uri;
                return this;
            }

            /// <summary>
            /// Sets when a notification is shown.
            /// </summary>
            public Request SetNotificationVisibility(DownloadVisibility visibility)
            {
                NotificationVisibility = visibility;
                return this;
            }

            /// <summary>
            /// Lets the media scanner pick up the file.
            /// </summary>
            public void AllowScanningByMediaScanner()
            {
            }
        }
    }
}
