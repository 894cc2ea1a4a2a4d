/*
 * Tracks uploads in memory by request id, saves each one to the Upload SQLite table, and drives
 * the Android notifications for them. The private constructor subscribes to the static Directory
 * upload events and starts a two-second timer. Each handler updates the Upload entry, writes it to
 * the database and then raises the matching event of this class. Restore reloads the table.
 * Callers queue ids for cancellation, and a Cancelled result removes the id through
 * MarkUploadAsCancelled. The timer keeps one ongoing progress notification summed over Pending
 * uploads, and each finished file upload gets its own notification.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Web;
using Timer = System.Timers.Timer;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    internal class UploadCache
    {
        /// <summary>
        /// The public events carry fewer arguments than the Directory events they relay:
        /// startedTime and averageSpeed are dropped.
        /// </summary>
        public delegate void FileUploadStatusChanged(Entities.Directory sender, Java.IO.File fileBeenUploaded, long uploadedSize, long totalSize, long requestId);
        public delegate void FileUploadedEventHandler(Entities.Directory sender, Java.IO.File fileUploaded, File uploadedFileOnRemote, Upload.UploadStatus actionStatus, long requestId);
        public delegate void TransferUploadedEventHandler(Entities.Directory sender, Java.IO.File fileUploaded, Transfer uploadedFileOnRemote, Upload.UploadStatus actionStatus, long requestId);

        public event FileUploadStatusChanged OnFileUploadStatusChanged;
        public event FileUploadedEventHandler OnFileUploaded;
        public event TransferUploadedEventHandler OnTransferUploaded;

        public bool HasLoaded { get; internal set; }

        /// <summary>
        /// Both the progress notification and the completion notifications are posted on this
        /// low-importance channel.
        /// </summary>
        private readonly NotificationChannelDetails _uploadServiceChannel = new NotificationChannelDetails("put.io.client.android.uploadchannel", "Upload Service", NotificationImportance.Low);

        private static UploadCache _instance;
        /// <summary>
        /// Keyed by RequestId; entries come from the status-changed handler or from Restore.
        /// </summary>
        private readonly Dictionary<long, Upload> _uploadCache;
        /// <summary>
        /// A list, so one id can be queued twice, and Remove in MarkUploadAsCancelled drops only
        /// the first occurrence.
        /// </summary>
        private readonly List<long> _cancellationRequestQueue;

        private Timer _notificationUpdatingTimer;
        /// <summary>
        /// A fixed id, so each timer tick replaces the same progress notification instead of adding
        /// a new one.
        /// </summary>
        private int _uploadStatusNotificationId;

        /// <summary>
        /// These three are created lazily on the first tick that finds Pending uploads and are then
        /// reused.
        /// </summary>
        private RemoteViews _notificationRemoteView;
        private Notification _notificationProgressStatus;
        private NotificationManager _notificationManager;

        private UploadCache()
        {
            _uploadCache = new Dictionary<long, Upload>();
            _cancellationRequestQueue = new List<long>();
            // Interval in milliseconds; System.Timers.Timer repeats by default and raises Elapsed
            // on a thread-pool thread.
            _notificationUpdatingTimer = new Timer(2000);
            _uploadStatusNotificationId = Utilities.GetNextNotificationId();

            Entities.Directory.OnFileUploadStatusChanged += Directory_OnFileUploadStatusChanged;
            Entities.Directory.OnFileUploaded += Directory_OnFileUploaded;
            Entities.Directory.OnTransferUploaded += Directory_OnTransferUploaded;
            _notificationUpdatingTimer.Elapsed += NotificationUpdatingTimer_Elapsed;
            _notificationUpdatingTimer.Start();
        }

        public void Restore()
        {
            ConnectionWrapper connection = null;

            try
            {
                _uploadCache.Clear();
                connection = DatabaseConnectionManager.GetConnection();
                // Creates the table when it is absent before the column migration and the query
                // run.
                connection.Connection.CreateTable<Upload>();

                try
                {
                    // If the column already exists, The SQLite library would throw an exception that we would ignore
                    connection.Connection.Execute("ALTER TABLE Upload ADD COLUMN \"IsTransfer\" INTEGER");
                }
                catch { }

                // Rows left Pending or Queued belong to uploads that cannot still be running after a
                // restore, so they are shown as Cancelled; only the in-memory copy is changed
                // here.
                List<Upload> results = connection.Connection.Query<Upload>("SELECT * FROM Upload");

                foreach (Upload item in results)
                {
                    if (item.Status == Upload.UploadStatus.Pending || item.Status == Upload.UploadStatus.Queued)
                    {
                        item.Status = Upload.UploadStatus.Cancelled;
                    }

                    // Any exception in this block, including one from Add, is swallowed by the
                    // outer catch, and HasLoaded then stays false.
                    _uploadCache.Add(item.RequestId, item);
                }

                HasLoaded = true;
            }
            catch { }

            connection?.Release();
        }

        private void Directory_OnTransferUploaded(Entities.Directory sender, Java.IO.File fileUploaded, Transfer transferOnRemote, DateTime startedTime, Upload.UploadStatus actionStatus, long requestId)
        {
            // The indexer throws if no status-changed event or Restore has added this id first;
            // nothing here catches that.
            Upload uploadItem = _uploadCache[requestId];
            double averageSpeedTime = (DateTime.Now - startedTime).TotalSeconds;

            uploadItem.Progress = 100;
            uploadItem.Status = actionStatus;
            // Speed in KiB per second over the whole upload: a 2,097,152-byte file in 4 seconds
            // gives 2048 / 4 = 512.
            uploadItem.AverageSpeed = ((fileUploaded.Length() / 1024d) / averageSpeedTime);
            uploadItem.TransferOnRemote = transferOnRemote?.Id;
            uploadItem.IsTransfer = true;

            // A Cancelled result also takes the id off the cancellation queue.
            if (uploadItem.Status == Upload.UploadStatus.Cancelled)
            {
                MarkUploadAsCancelled(uploadItem.RequestId);
            }

            // The row is saved before subscribers are told, so they see the final state in the
            // database.
            UpdateUploadItemOnDatabase(uploadItem);
            OnTransferUploaded?.Invoke(sender, fileUploaded, transferOnRemote, actionStatus, requestId);
        }

        private void Directory_OnFileUploaded(Entities.Directory sender, Java.IO.File fileUploaded, File uploadedFileOnRemote, DateTime startedTime, Upload.UploadStatus actionStatus, long requestId)
        {
            Upload uploadItem = _uploadCache[requestId];
            double averageSpeedTime = (DateTime.Now - startedTime).TotalSeconds;

            uploadItem.Progress = 100;
            uploadItem.Status = actionStatus;
            uploadItem.AverageSpeed = ((fileUploaded.Length() / 1024d) / averageSpeedTime);
            uploadItem.FileOnRemote = uploadedFileOnRemote?.Id;
            uploadItem.IsTransfer = false;

            if (uploadItem.Status == Upload.UploadStatus.Cancelled)
            {
                MarkUploadAsCancelled(uploadItem.RequestId);
            }

            UpdateUploadItemOnDatabase(uploadItem);
            OnFileUploaded?.Invoke(sender, fileUploaded, uploadedFileOnRemote, actionStatus, requestId);

            try
            {
                if (Utilities.GetContext() != null)
                {
                    // Only Success and Failed get a system notification; other results, such as
                    // Cancelled, only raise the event.
                    if (actionStatus == Upload.UploadStatus.Failed || actionStatus == Upload.UploadStatus.Success)
                    {
                        NotificationCompat.Builder notificationCompatBuilder = new NotificationCompat.Builder(Utilities.GetContext(), NotificationChannelManager.Instance.GetNotificationChannel(_uploadServiceChannel));
                        NotificationManager manager = _notificationManager ?? (_notificationManager = (NotificationManager)Utilities.GetContext().GetSystemService(Context.NotificationService));
                        Intent intent = new Intent(Utilities.GetContext(), typeof(MainActivity));
                        NotificationCompat.BigTextStyle bigTextStyle = new NotificationCompat.BigTextStyle(notificationCompatBuilder);
                        string title = "";
                        string message = "";
                        Notification notification;

                        intent.SetAction(Intent.ActionMain);
                        intent.AddCategory(Intent.CategoryLauncher);
                        // The main action, launcher category and these flags make a tap reopen the
                        // app's existing task, as the home-screen icon does.
                        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ResetTaskIfNeeded);

                        if (actionStatus == Upload.UploadStatus.Success)
                        {
                            title = "Upload Completed";
                            message = "The file, '" + fileUploaded.Name + "' was successfully uploaded to Put.io. Visit the application for more details.";
                        }
                        else
                        {
                            title = "Upload Failed";
                            message = "For some reason the file, '" + fileUploaded.Name + "' failed to upload. ";
                        }

                        bigTextStyle.SetBigContentTitle(title);
                        bigTextStyle.BigText(message);
                        bigTextStyle.SetSummaryText(message);

                        notificationCompatBuilder.SetContentTitle(title);
                        notificationCompatBuilder.SetContentText(message);
                        notificationCompatBuilder.SetSmallIcon(Resource.Drawable.notification_icon);
                        notificationCompatBuilder.SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.app_icon));
                        notificationCompatBuilder.SetColor((int)Color.White);

                        // Building the style builds the builder it was attached to.
                        notification = bigTextStyle.Build();
                        // AutoCancel removes the notification once it is tapped.
                        notification.Flags |= NotificationFlags.AutoCancel;
                        notification.ContentIntent = PendingIntent.GetActivity(Utilities.GetContext(), 0, intent, 0);

                        // A new id each time, so completion notifications stack up beside the
                        // progress notification instead of replacing it.
                        manager.Notify(Utilities.GetNextNotificationId(), notification);
                    }
                }
            }
            catch { }
        }

        private void Directory_OnFileUploadStatusChanged(Entities.Directory sender, Java.IO.File fileBeenUploaded, double averageSpeed, long uploadedSize, long totalSize, long requestId)
        {
            Upload uploadItem = null;

            // The first event for an id creates the entry as Queued; each later event marks it
            // Pending, so the timer starts counting it only from the second event.
            if (!_uploadCache.ContainsKey(requestId))
            {
                _uploadCache.Add(requestId, uploadItem = new Upload(fileBeenUploaded, requestId)
                {
                    Status = Upload.UploadStatus.Queued

                });
            }
            else
            {
                uploadItem = _uploadCache[requestId];
                uploadItem.Status = Upload.UploadStatus.Pending;
            }

            uploadItem.AverageSpeed = averageSpeed;
            // Integer percent: 300 of 1200 bytes gives 30000 / 1200 = 25. A totalSize of 0 gives
            // 0.
            uploadItem.Progress = totalSize > 0 ? (int)((uploadedSize * 100) / totalSize) : 0;
            // Cleared while the upload is in progress; it is set only by the completion handler.
            uploadItem.FileOnRemote = default(long?);
            uploadItem.UploadedSize = uploadedSize;
            // Every progress event writes the row.
            UpdateUploadItemOnDatabase(uploadItem);

            OnFileUploadStatusChanged?.Invoke(sender, fileBeenUploaded, uploadedSize, totalSize, requestId);
        }

        public void UpdateUploadItemOnDatabase(Upload item)
        {
            ConnectionWrapper connection = null;

            try
            {
                connection = DatabaseConnectionManager.GetConnection();
                // InsertOrReplace matches on the row's key; database errors are swallowed.
                connection.Connection.InsertOrReplace(item);
            }
            catch { }

            connection?.Release();
        }

        public bool Any()
        {
            return _uploadCache.Any();
        }

        public Upload Find(long requestId)
        {
            try
            {
                // An unknown id makes the indexer throw, and the empty catch turns that into null.
                return _uploadCache[requestId];
            }
            catch { }

            return null;
        }

        public void QueueForCancellation(Upload uploadDetail)
        {
            QueueForCancellation(uploadDetail.RequestId);
        }

        public void QueueForCancellation(Upload[] uploadDetails)
        {
            // Reduces the uploads to their request ids and queues them all in one AddRange.
            QueueForCancellation(uploadDetails.Select(i => i.RequestId).ToArray());
        }

        public void QueueForCancellation(long requestId)
        {
            _cancellationRequestQueue.Add(requestId);
        }

        public void QueueForCancellation(long[] requestIds)
        {
            _cancellationRequestQueue.AddRange(requestIds);
        }

        public bool IsQueuedForCancellation(long requestId)
        {
            return _cancellationRequestQueue.Contains(requestId);
        }

        public void MarkUploadAsCancelled(long requestId)
        {
            _cancellationRequestQueue.Remove(requestId);
            // Throws for an id that is not cached, after the id has already left the queue.
            _uploadCache[requestId].Status = Upload.UploadStatus.Cancelled;
        }

        public void Remove(long requestId)
        {
            // Memory is updated first, so the entry is gone even if the database delete fails.
            _uploadCache.Remove(requestId);

            ConnectionWrapper connection = null;

            try
            {
                connection = DatabaseConnectionManager.GetConnection();
                connection.Connection.Execute("DELETE FROM Upload WHERE RequestId=?", requestId);
            }
            catch { }

            connection?.Release();
        }

        public void Remove(long[] requestIds)
        {
            foreach (long requestId in requestIds)
            {
                _uploadCache.Remove(requestId);
            }

            ConnectionWrapper connection = null;

            try
            {
                connection = DatabaseConnectionManager.GetConnection();
                // One connection serves every delete; an exception stops the remaining deletes,
                // while memory has already dropped all the ids.
                foreach (long requestId in requestIds)
                {
                    connection.Connection.Execute("DELETE FROM Upload WHERE RequestId=?", requestId);
                }
            }
            catch { }

            connection?.Release();
        }

        public void RemoveAll()
        {
            // HasLoaded goes back to false, so Restore must run again before the cache counts as
            // loaded.
            HasLoaded = false;
            _uploadCache.Clear();

            ConnectionWrapper connection = null;

            try
            {
                connection = DatabaseConnectionManager.GetConnection();
                connection.Connection.DeleteAll<Upload>();

            }
            catch { }

            connection?.Release();
        }

        public Upload[] GetAllUploads()
        {
            return _uploadCache.Select(i => i.Value).ToArray();
        }

        public static UploadCache GetInstance()
        {
            // Created on first call without locking; creating it subscribes the handlers and
            // starts the timer.
            return _instance ?? (_instance = new UploadCache());
        }

        private void NotificationUpdatingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Without a context no notification can be built, so the tick does nothing.
            if (Utilities.GetContext() == null)
            {
                return;
            }

            // Only Pending uploads count here; Queued entries and finished uploads are left out.
            var items = _uploadCache.Where(i => i.Value.Status == Upload.UploadStatus.Pending).Select(i => i.Value).ToList();
            long totalSize = items.Sum(i => i.FileSize);
            long totalSizeUploaded = items.Sum(i => i.UploadedSize);
            // Percent of bytes sent across pending uploads: 3,145,728 of 12,582,912 bytes gives
            // 25. It is used only when items is not empty.
            double progress = ((totalSizeUploaded * 100d) / totalSize);

            // No pending uploads and no progress notification yet, so there is nothing to show or
            // remove.
            if (!items.Any() && _notificationRemoteView == null)
            {
                return;
            }

            if (_notificationRemoteView == null)
            {
                _notificationManager = _notificationManager ?? (NotificationManager)Utilities.GetContext().GetSystemService(Context.NotificationService);
                _notificationRemoteView = new RemoteViews(Utilities.GetContext().PackageName, Resource.Layout.UploadActivityProgressModalNotificationLayout);

                NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder(Utilities.GetContext(), NotificationChannelManager.Instance.GetNotificationChannel(_uploadServiceChannel));
                notificationBuilder.SetCustomContentView(_notificationRemoteView);
                notificationBuilder.SetSmallIcon(Resource.Drawable.notification_icon);
                _notificationProgressStatus = notificationBuilder.Build();
                // OngoingEvent and NoClear stop the user from swiping it away; it goes only
                // through Cancel below.
                _notificationProgressStatus.Flags |= NotificationFlags.OngoingEvent | NotificationFlags.NoClear;
            }

            if (items.Any())
            {
                // Seconds left per item is remaining bytes over speed in bytes per second, and the
                // largest is taken: 5,242,880 bytes left at 512 KiB/s gives 5,242,880 / 524,288 =
                // 10.
                int lowestTimeRemainingSeconds = (int)items.Max(i => ((i.FileSize - i.UploadedSize) / (i.AverageSpeed * 1024)));
                string timeRemaining = Utilities.ToHumanReadableTime(lowestTimeRemainingSeconds);
                string message = "";

                // A non-negative estimate with empty formatted text reads as about to finish; a
                // negative estimate falls through to "Pending...".
                if (lowestTimeRemainingSeconds >= 0 && string.IsNullOrWhiteSpace(timeRemaining))
                {
                    message = "Should finish right about now.";
                }
                else if (lowestTimeRemainingSeconds >= 0)
                {
                    message = "Might take around, " + timeRemaining + ".";
                }
                else
                {
                    message = "Pending...";
                }

                _notificationRemoteView.SetTextViewText(Resource.Id.textView2, "Uploading Files ( " + items.Count().ToString() + (items.Count() == 1 ? " file " : " files ") + " )");
                _notificationRemoteView.SetProgressBar(Resource.Id.progressBar, 100, (int)progress, false);
                _notificationRemoteView.SetTextViewText(Resource.Id.textView1, message);
                // Shows the combined size of the pending files, not the bytes already sent.
                _notificationRemoteView.SetTextViewText(Resource.Id.textView3, Utilities.ToHumanReadableSize(totalSize, true));

                // Posting with the fixed id refreshes the existing progress notification in place.
                _notificationManager.Notify(_uploadStatusNotificationId, _notificationProgressStatus);
            }
            else
            {
                // Once no upload is Pending, the progress notification is removed, but the built
                // RemoteViews and Notification are kept for the next batch.
                _notificationManager.Cancel(_uploadStatusNotificationId);
            }
        }
    }

}
