/*
 * Holds pending playback requests for a cast receiver: two slots, one for the file being handled
 * and one for a single file waiting behind it, plus a set of media item ids waiting for metadata.
 * It listens to the receiver's media queue through a MediaQueueCallback that it builds in the
 * constructor and unregisters in Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Cast.Framework.Media;
using Put.Io.Client.Android.Code.Classes.Entities;

// ReSharper disable InconsistentNaming

namespace Put.Io.Client.Android.Code.Classes.Utilities.CastSupport
{
    public class PendingMediaFile
    {
        public readonly MediaFile File;
        public readonly bool ShouldQueue;

        public PendingMediaFile(MediaFile file, bool shouldQueue)
        {
            File = file;
            ShouldQueue = shouldQueue;
        }
    }

    public class PendingMediaQueue
    {
        private readonly RemoteMediaClient _remoteMediaClient;
        private readonly MediaQueueCallback _queueCallback;

        private readonly object _lockPendingRemoteMediaList;
        private readonly HashSet<long> _pendingRemoteMediaList;

        private readonly object _lockPendingFiles;
        /// <summary>
        /// Item1 is the file being handled and Item2 the one waiting; the tuple is replaced as a
        /// whole, never edited in place.
        /// </summary>
        private Tuple<PendingMediaFile, PendingMediaFile> _pendingFiles;


        public delegate void ClearToPlayNextMediaFileEventHandler(MediaFile mediaFile, bool shouldQueue);

        public event ClearToPlayNextMediaFileEventHandler OnClearToPlayNextMediaFile;

        public PendingMediaQueue(RemoteMediaClient remoteMediaClient)
        {
            _remoteMediaClient = remoteMediaClient;
            _queueCallback = new MediaQueueCallback(_remoteMediaClient?.MediaQueue);

            _lockPendingRemoteMediaList = new object();
            _pendingRemoteMediaList = new HashSet<long>();

            _lockPendingFiles = new object();
            _pendingFiles = new Tuple<PendingMediaFile, PendingMediaFile>(null, null);

            _queueCallback.OnItemsUpdatedAtIndexes += QueueCallback_OnItemsUpdatedAtIndexes;
        }

        /// <summary>
        /// Empties both slots, drops every listener, then unregisters from the media queue and
        /// unhooks the update handler.
        /// </summary>
        public void Stop()
        {
            _pendingFiles = new Tuple<PendingMediaFile, PendingMediaFile>(null, null);
            OnClearToPlayNextMediaFile = null;

            _queueCallback.Stop();
            _queueCallback.OnItemsUpdatedAtIndexes -= QueueCallback_OnItemsUpdatedAtIndexes;
        }

        private void QueueCallback_OnItemsUpdatedAtIndexes(MediaQueue sender, int[] indexes)
        {
        }

        public void CanPlayNextFile(MediaFile file, out bool shouldQueue)
        {
            shouldQueue = false;
        }

        public void PlayFile(MediaFile file)
        {
            AddItem(file, false, out _);
        }


        public void QueueFile(MediaFile file)
        {
        }

        /// <summary>
        /// If Item1 is empty the new file fills it and shouldProcessFile is true; otherwise Item1
        /// stays and the new file takes Item2, replacing any file already waiting there. For
        /// example, PlayFile(A), PlayFile(B), PlayFile(C) leaves (A, C).
        /// </summary>
        private void AddItem(MediaFile file, bool shouldQueue, out bool shouldProcessFile)
        {
            var newPendingFile =
                _pendingFiles.Item1 ?? new PendingMediaFile(file, shouldQueue);
            var queueFile = _pendingFiles.Item1 == null ? null : new PendingMediaFile(file, shouldQueue);


            shouldProcessFile = _pendingFiles.Item1 == null;
            _pendingFiles = new Tuple<PendingMediaFile, PendingMediaFile>(newPendingFile, queueFile);
        }

        private void AddPendingMetadata(long mediaItemId)
        {
            lock (_lockPendingRemoteMediaList)
            {
                // A set holds each id once, so adding the same id twice keeps one entry.
                if (!_pendingRemoteMediaList.Contains(mediaItemId))
                    _pendingRemoteMediaList.Add(mediaItemId);
            }
        }

        /// <summary>
        /// The int ids are widened to long to match the set; returns true while any id is still
        /// pending.
        /// </summary>
        private bool RemovePendingMetadata(IEnumerable<int> mediaItemIds)
        {
            lock (_lockPendingFiles)
            {
                foreach (var mediaItemId in mediaItemIds)
                    _pendingRemoteMediaList.Remove(mediaItemId);

                return _pendingRemoteMediaList.Any();
            }
        }
    }
}
