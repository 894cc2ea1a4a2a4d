/*
 * Tracks playback on a cast receiver and turns Cast SDK callback interfaces into C# events.
 * CastMediaPlayList follows one RemoteMediaClient's status through a RemoteMediaClientListener and
 * uses one flag to turn player states into start and finish transitions. When an item finishes, it
 * sets the saved resume point to zero and, if auto-advance is on for that kind of file, asks for
 * the next file's full details. Replies arrive on an event of the MediaFile type and are passed on
 * only when their request id matches. Each remaining class forwards one SDK callback interface to
 * events with the same arguments.
 */
using System;
using Android.Gms.Cast;
using Android.Gms.Cast.Framework.Media;
using Java.Lang;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

// ReSharper disable InconsistentNaming

namespace Put.Io.Client.Android.Code.Classes.Utilities.CastSupport
{
    internal class CastMediaPlayList
    {
        public delegate void NextMediaFileDetailsReceived(MediaFile mediaFile);
        /// <summary>
        /// Raised with the next file's details once a reply with the matching request id arrives
        /// after an item finished.
        /// </summary>
        public event NextMediaFileDetailsReceived OnNextMediaFileDetailsReceived;
        public delegate void PlayedMediaFileChangedEventHandler(long previousMediaFileId, long currentMediaFileId);
        public event PlayedMediaFileChangedEventHandler OnPlayedMediaFileChanged;

        private readonly MainActivity _mainActivity;
        private readonly RemoteMediaClient _remoteMediaClient;
        private readonly RemoteMediaClientListener _remoteMediaClientListener;
        /// <summary>
        /// True from a start transition until the next finished or unknown status, so each
        /// transition fires once per item.
        /// </summary>
        private bool _startedPlaying;
        private long _lastPlayedFile;
        /// <summary>
        /// Holds the request id that replies are compared against; replies with any other id are
        /// dropped.
        /// </summary>
        private readonly RequestIdContainer _requestIdListContainerNextMediaFile;

        public CastMediaPlayList(MainActivity mainActivity, RemoteMediaClient remoteMediaClient)
        {
            _mainActivity = mainActivity;
            _remoteMediaClient = remoteMediaClient;
            _startedPlaying = false;
            _remoteMediaClientListener = new RemoteMediaClientListener();
            _requestIdListContainerNextMediaFile = new RequestIdContainer();

            _remoteMediaClientListener.OnStatusUpdatedEvent += RemoteMediaClientListener_OnStatusUpdatedEvent;

            // The event is reached through the MediaFile type, so replies to requests made
            // anywhere come to this handler; the request id check filters them.
            MediaFile.OnNextFileWithCompleteDetailsReceived +=
                MediaFile_OnNextFileWithCompleteDetailsReceived;

            // Registering before RequestStatus lets the listener receive the status update that
            // the request produces.
            _remoteMediaClient.RegisterCallback(_remoteMediaClientListener);
            _remoteMediaClient.RequestStatus();

            // Runs the handler once now so the flag matches what the receiver is already doing,
            // without waiting for the first update.
            RemoteMediaClientListener_OnStatusUpdatedEvent(_remoteMediaClient, EventArgs.Empty);
        }

        /// <summary>
        /// Idle with reason finished after a start ends an item; playing, paused or buffering with
        /// a current item starts one.
        /// </summary>
        private void RemoteMediaClientListener_OnStatusUpdatedEvent(object sender, EventArgs e)
        {
            // A missing client, status or player state counts as not playing, so the next playing
            // status fires a new start.
            if (_remoteMediaClient?.MediaStatus?.PlayerState == null)
            {
                _startedPlaying = false;
                return;
            }

            if (_remoteMediaClient.MediaStatus.PlayerState == MediaStatus.PlayerStateIdle)
            {
                // Idle for any other reason, such as cancelled, interrupted or error, returns
                // without clearing the flag and is not treated as a finish.
                if (_remoteMediaClient.MediaStatus.IdleReason != MediaStatus.IdleReasonFinished)
                    return;

                if (_startedPlaying)
                {
                    OnMediaPlaybackStopped();
                }

                // Clearing the flag after the callback means repeated finished updates for the
                // same item run the stop steps only once.
                _startedPlaying = false;
            }
            else if (_remoteMediaClient.MediaStatus.PlayerState == MediaStatus.PlayerStatePlaying ||
                     _remoteMediaClient.MediaStatus.PlayerState == MediaStatus.PlayerStatePaused ||
                     _remoteMediaClient.MediaStatus.PlayerState == MediaStatus.PlayerStateBuffering)
            {
                // A status with no current item is ignored and leaves the flag as it was.
                if (_remoteMediaClient.CurrentItem == null)
                    return;

                if (!_startedPlaying)
                {
                    OnMediaPlaybackStarted();
                }

                _startedPlaying = true;
            }
        }

        private void OnMediaPlaybackStarted()
        {
        }

        /// <summary>
        /// Sets the finished file's resume point to zero first, then asks for the file that follows
        /// it.
        /// </summary>
        private void OnMediaPlaybackStopped()
        {
            UpdateFinishedFileStatus();
            GetNextMediaFileDetails();
        }

        private void GetNextMediaFileDetails()
        {
            // Nothing is requested once the activity reports no cast session.
            if (!_mainActivity.IsInCastSession)
                return;

            // The file id is read from the metadata of the media that just finished; without it
            // there is nothing to advance from.
            if (!Utilities.GetFileIdFromMediaItemMetaData(_remoteMediaClient?.MediaInfo, out var fileId))
                return;

            // Only a file found in the local cache that is a MediaFile can be advanced from.
            if (!(FileCache.GetInstance().Find(fileId) is MediaFile file))
                return;

            var settings = ApplicationSettings.GetInstance();

            // Audio and video each have their own auto-advance setting; a media file of any other
            // type never advances.
            bool shouldAutomaticallyAdvanceAudio = file is AudioFile &&
                                                   settings.ChromecastSettingsAutomaticallyAdvanceToNextAudioFile;
            bool shouldAutomaticallyAdvanceVideo = file is Video &&
                                                   settings.ChromecastSettingsAutomaticallyAdvanceToNextVideoFile;

            if (shouldAutomaticallyAdvanceVideo || shouldAutomaticallyAdvanceAudio)
            {
                // The container is passed along so that the reply's id can be checked against it
                // in the handler below.
                file.GetNextMediaFileWithCompleteDetails(_requestIdListContainerNextMediaFile);
            }
        }

        private void MediaFile_OnNextFileWithCompleteDetailsReceived(MediaFile sender, MediaFile nextFile,
            RemoteActionStatus actionStatus, long requestId)
        {
            // Any reply whose id differs from the one the container currently holds is ignored.
            if (_requestIdListContainerNextMediaFile.GetRequestId() != requestId)
                return;

            OnNextMediaFileDetailsReceived?.Invoke(nextFile);
        }

        private void UpdateFinishedFileStatus()
        {
            // Zero elapsed time stores a resume point of zero, so a finished file starts from its
            // beginning next time.
            UpdateCurrentMediaFileProgress(_remoteMediaClient, 0, 0);
        }

        /// <summary>
        /// Stores the receiver's elapsed time as the resume point of the file it is playing,
        /// converted from milliseconds to seconds: 90500 ms becomes 90.5.
        /// </summary>
        public static void UpdateCurrentMediaFileProgress(RemoteMediaClient remoteMediaClient, long elapsedMilliseconds,
            long durationMilliseconds)
        {
            // Exceptions from settings, the cache or the update are swallowed, so callers never
            // see a failure here.
            try
            {
                var settings = ApplicationSettings.GetInstance();

                // Returns before any lookup when neither resume setting is on.
                if (!settings.RememberCurrentPlace && !settings.RememberCurrentPlaceForAudioFiles)
                    return;

                if (!Utilities.GetFileIdFromMediaItemMetaData(remoteMediaClient?.MediaInfo, out var fileId))
                    return;

                var file = FileCache.GetInstance().Find(fileId);

                if (file == null)
                    return;

                // The video setting covers only Video files and the audio setting only AudioFile;
                // files of other kinds keep their stored position.
                if ((settings.RememberCurrentPlace && file is Video) ||
                    (settings.RememberCurrentPlaceForAudioFiles && file is AudioFile))
                {
                    file.StartFrom = elapsedMilliseconds / 1000.0;
                    file.UpdateCurrentPosition();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks the receiver for a fresh status without waiting for it and drops every subscriber
        /// of this object's two public events.
        /// </summary>
        public void Reset()
        {
            _remoteMediaClient?.RequestStatusAsync();
            OnNextMediaFileDetailsReceived = null;
            OnPlayedMediaFileChanged = null;
        }
    }

    /// <summary>
    /// Turns each RemoteMediaClient callback into an event with no data whose sender is the
    /// listener itself.
    /// </summary>
    public class RemoteMediaClientListener : RemoteMediaClient.Callback
    {
        public event EventHandler OnAdBreakStatusUpdatedEvent;
        public event EventHandler OnMetadataUpdatedEvent;
        public event EventHandler OnPreloadStatusUpdatedEvent;
        public event EventHandler OnQueueStatusUpdatedEvent;
        public event EventHandler OnSendingRemoteMediaRequestEvent;
        public event EventHandler OnStatusUpdatedEvent;

        public override void OnAdBreakStatusUpdated()
        {
            OnAdBreakStatusUpdatedEvent?.Invoke(this, EventArgs.Empty);
        }

        public override void OnMetadataUpdated()
        {
            OnMetadataUpdatedEvent?.Invoke(this, EventArgs.Empty);
        }

        public override void OnPreloadStatusUpdated()
        {
            OnPreloadStatusUpdatedEvent?.Invoke(this, EventArgs.Empty);
        }

        public override void OnQueueStatusUpdated()
        {
            OnQueueStatusUpdatedEvent?.Invoke(this, EventArgs.Empty);
        }

        public override void OnSendingRemoteMediaRequest()
        {
            OnSendingRemoteMediaRequestEvent?.Invoke(this, EventArgs.Empty);
        }

        public override void OnStatusUpdated()
        {
            OnStatusUpdatedEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Forwards messages received from a cast device; the namespace and message text pass through
    /// unchanged.
    /// </summary>
    public class CastClassIMessageReceivedCallback : Java.Lang.Object, CastClass.IMessageReceivedCallback
    {
        public delegate void MessageReceivedEventHandler(CastDevice castDevice,
            string @namespace, string message);

        public event MessageReceivedEventHandler OnMessageReceivedEvent;

        public void OnMessageReceived(CastDevice castDevice, string @namespace, string message)
        {
            OnMessageReceivedEvent?.Invoke(castDevice, @namespace, message);
        }
    }

    /// <summary>
    /// Forwards the application-status-changed callback as an event with no arguments.
    /// </summary>
    public class CastClassListener : CastClass.Listener
    {
        public delegate void ApplicationStatusChangedEvent();

        public event ApplicationStatusChangedEvent OnApplicationStatusChangedEvent;

        public override void OnApplicationStatusChanged()
        {
            OnApplicationStatusChangedEvent?.Invoke();
        }
    }

    /// <summary>
    /// Forwards one MediaQueue's callbacks as events that carry the queue as sender.
    /// </summary>
    public class MediaQueueCallback : MediaQueue.Callback
    {
        public delegate void ItemsUpdatedAtIndexesEventHandler(MediaQueue sender, int[] indexes);

        public delegate void ItemsRemovedAtIndexesEventHandler(MediaQueue sender, int[] indexes);

        public delegate void ItemsInsertedInRangeEventHandler(MediaQueue sender, int insertIndex, int insertCount);

        public delegate void MediaQueueChangedEventHandler(MediaQueue sender);

        public delegate void MediaQueueWillChangeEventHandler(MediaQueue sender);

        public delegate void ItemsReloadedEventHandler(MediaQueue sender);

        public event ItemsUpdatedAtIndexesEventHandler OnItemsUpdatedAtIndexes;
        public event ItemsRemovedAtIndexesEventHandler OnItemsRemovedAtIndexes;
        public event ItemsInsertedInRangeEventHandler OnItemsInsertedInRange;
        public event MediaQueueChangedEventHandler OnMediaQueueChanged;
        public event MediaQueueWillChangeEventHandler OnMediaQueueWillChange;
        public event ItemsReloadedEventHandler OnItemsReloaded;


        private readonly MediaQueue _mediaQueue;

        public MediaQueueCallback(MediaQueue mediaQueue)
        {
            _mediaQueue = mediaQueue;
            // Registration happens in the constructor, so events can fire as soon as the object
            // exists; Stop detaches it.
            _mediaQueue.RegisterCallback(this);
        }

        public override void ItemsUpdatedAtIndexes(int[] indexes)
        {
            OnItemsUpdatedAtIndexes?.Invoke(_mediaQueue, indexes);
        }

        public override void ItemsRemovedAtIndexes(int[] indexes)
        {
            OnItemsRemovedAtIndexes?.Invoke(_mediaQueue, indexes);
        }

        public override void ItemsInsertedInRange(int insertIndex, int insertCount)
        {
            OnItemsInsertedInRange?.Invoke(_mediaQueue, insertIndex, insertCount);
        }

        public override void MediaQueueChanged()
        {
            OnMediaQueueChanged?.Invoke(_mediaQueue);
        }

        public override void MediaQueueWillChange()
        {
            OnMediaQueueWillChange?.Invoke(_mediaQueue);
        }

        public override void ItemsReloaded()
        {
            OnItemsReloaded?.Invoke(_mediaQueue);
        }

        public void Stop()
        {
            _mediaQueue.UnregisterCallback(this);
        }
    }

    /// <summary>
    /// Each callback converts its Java object with as, so an object that is not a Session reaches
    /// handlers as null.
    /// </summary>
    public class SessionManagerListenerImplementation : Java.Lang.Object, global::Android.Gms.Cast.Framework.ISessionManagerListener
    {
        public delegate void SessionEndedEventHandler(global::Android.Gms.Cast.Framework.Session session, int error);

        public delegate void SessionEndingEventHandler(global::Android.Gms.Cast.Framework.Session session);

        public delegate void SessionResumeFailedEventHandler(global::Android.Gms.Cast.Framework.Session session, int error);

        public delegate void SessionResumedEventHandler(global::Android.Gms.Cast.Framework.Session session, bool wasSuspended);

        public delegate void SessionResumingEventHandler(global::Android.Gms.Cast.Framework.Session session, string sessionId);

        public delegate void SessionStartFailedEventHandler(global::Android.Gms.Cast.Framework.Session session, int error);

        public delegate void SessionStartedEventHandler(global::Android.Gms.Cast.Framework.Session session, string sessionId);

        public delegate void SessionStartingEventHandler(global::Android.Gms.Cast.Framework.Session session);

        public delegate void SessionSuspendedEventHandler(global::Android.Gms.Cast.Framework.Session session, int reason);

        public event SessionEndedEventHandler OnSessionEndedEvent;
        public event SessionEndingEventHandler OnSessionEndingEvent;
        public event SessionResumedEventHandler OnSessionResumedEvent;
        public event SessionResumeFailedEventHandler OnSessionResumeFailedEvent;
        public event SessionResumingEventHandler OnSessionResumingEvent;
        public event SessionStartedEventHandler OnSessionStartedEvent;
        public event SessionStartFailedEventHandler OnSessionStartFailedEvent;
        public event SessionStartingEventHandler OnSessionStartingEvent;
        public event SessionSuspendedEventHandler OnSessionSuspendedEvent;

        public void OnSessionEnded(Java.Lang.Object session, int error)
        {
            OnSessionEndedEvent?.Invoke(session as global::Android.Gms.Cast.Framework.Session, error);
        }

        public void OnSessionEnding(Java.Lang.Object session)
        {
            OnSessionEndingEvent?.Invoke(session as global::Android.Gms.Cast.Framework.Session);
        }

        public void OnSessionResumeFailed(Java.Lang.Object session, int error)
        {
            OnSessionResumeFailedEvent?.Invoke(session as global::Android.Gms.Cast.Framework.Session, error);
        }

        public void OnSessionResumed(Java.Lang.Object session, bool wasSuspended)
        {
            OnSessionResumedEvent?.Invoke(session as global::Android.Gms.Cast.Framework.Session, wasSuspended);
        }

        public void OnSessionResuming(Java.Lang.Object session, string sessionId)
        {
            OnSessionResumingEvent?.Invoke(session as global::Android.Gms.Cast.Framework.Session, sessionId);
        }

        public void OnSessionStartFailed(Java.Lang.Object session, int error)
        {
            OnSessionStartFailedEvent?.Invoke(session as global::Android.Gms.Cast.Framework.Session, error);
        }

        public void OnSessionStarted(Java.Lang.Object session, string sessionId)
        {
            OnSessionStartedEvent?.Invoke(session as global::Android.Gms.Cast.Framework.Session, sessionId);
        }

        public void OnSessionStarting(Java.Lang.Object session)
        {
            OnSessionStartingEvent?.Invoke(session as global::Android.Gms.Cast.Framework.Session);
        }

        public void OnSessionSuspended(Java.Lang.Object session, int reason)
        {
            OnSessionSuspendedEvent?.Invoke(session as global::Android.Gms.Cast.Framework.Session, reason);
        }
    }

    /// <summary>
    /// Forwards receiver progress in milliseconds and adds the listener as the first argument.
    /// </summary>
    public class ChromecastProgressListener : Java.Lang.Object, RemoteMediaClient.IProgressListener
    {
        public delegate void ProgressUpdatedEventHandler(ChromecastProgressListener progressListener,
            long elapsedMilliseconds, long durationMilliseconds);

        public event ProgressUpdatedEventHandler OnProgressUpdatedEvent;

        public void OnProgressUpdated(long progressMs, long durationMs)
        {
            OnProgressUpdatedEvent?.Invoke(this, progressMs, durationMs);
        }
    }
}
