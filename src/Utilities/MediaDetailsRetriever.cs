/*
 * Runs a background scan that collects videos and fetches media details for each one in parallel,
 * reporting progress through events. StartScan checks its preconditions, sets the in-progress flag
 * through MarkScanStatus, assigns a new request id and queues the work on the thread pool. The
 * work raises OnScanStarted, opens a database connection, and hands each list of found videos to
 * OnSomeVideosRetrieved, which splits it into groups, runs one thread per group and returns only
 * once all have finished. Every processed video bumps the shared progress counter, which raises
 * OnMediaDetailsUpdated every InformThreshold videos; at the end the flag is cleared and
 * OnScanCompleted is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using File = Put.Io.Client.Android.Code.Classes.Entities.File;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    internal class MediaDetailsRetriever
    {
        #region Singleton

        #region Private Fields

        #region [Instance]

        private static MediaDetailsRetriever _instance;

        #endregion

        #region [Locks]

        private static readonly object Lock = new object();

        #endregion

        #endregion


        #region Public Properties

        public static MediaDetailsRetriever Instance
        {
            get
            {
                // The lock makes concurrent first accesses share one instance.
                lock (Lock)
                {
                    if (_instance == null)
                    {
                        _instance = new MediaDetailsRetriever();
                    }
                }

                return _instance;
            }
        }

        #endregion

        #endregion

        #region Events

        public event EventHandler OnScanStarted;

        /// <summary>
        /// Raised from whichever worker thread completes a multiple of the progress threshold, not
        /// from the scan thread.
        /// </summary>
        public event EventHandler OnMediaDetailsUpdated;

        /// <summary>
        /// Raised both when the scan finishes and when it fails with an exception.
        /// </summary>
        public event EventHandler OnScanCompleted;

        #endregion

        #region Private Fields

        #region [Variables]

        /// <summary>
        /// Read and written only under _lock, and changed only through MarkScanStatus.
        /// </summary>
        private bool _isScanInProgress;

        private readonly object _lock = new object();

        #endregion

        #region [Kons]

        private readonly MediaDetailsRetrieverProgress _progress;

        #endregion

        #endregion

        #region Public Properties

        public bool IsScanInProgress
        {
            get
            {
                lock (_lock)
                {
                    return _isScanInProgress;
                }
            }
        }

        #endregion


        #region Ctors

        public MediaDetailsRetriever()
        {
            // The threshold of 10 sets both how often OnMediaDetailsUpdated fires and how many
            // groups each video list is split into.
            _progress = new MediaDetailsRetrieverProgress(10);

            _progress.OnInformThresholdTriggered += Progress_OnInformThresholdTriggered;
        }

        private void Progress_OnInformThresholdTriggered(object sender, EventArgs e)
        {
            OnMediaDetailsUpdated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Retrieves all videos from the given directory (the root directory by default) and its subdirectories
        /// on a background thread, and retrieves the media details of each video.
        /// </summary>
        public bool StartScan(RequestIdListContainer requestIdContainer,
            Put.Io.Client.Android.Code.Classes.Entities.Directory rootDirectory = null)
        {
            // These early exits leave the in-progress flag untouched.
            if (requestIdContainer == null) return false;

            if (!ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
                return false;

            // Make true if false
            if (!MarkScanStatus(true))
            {
                // A scan is already running, so this call starts nothing.
                return false;
            }

            // First set the request id, so that thread safe has granted if consecutive scan calls are made.
            //   With that way, any consecutive call sees the requestid has already assigned.
            long newRequestId = Utilities.GetNextRequestId();
            // The id is stored before the work is queued, so it is already visible by the time the
            // background work begins.
            requestIdContainer.SetRequestId(newRequestId);

            ThreadPool.QueueUserWorkItem(rId =>
            {
                ConnectionWrapper connectionWrapper = null;

                try
                {
                    try
                    {
                        // Handler exceptions are swallowed so a failing subscriber cannot abort
                        // the scan.
                        OnScanStarted?.Invoke(this, EventArgs.Empty);
                    }
                    catch
                    {
                    }

                    try
                    {
                        // If no connection can be obtained, the scan carries on with a null
                        // wrapper.
                        connectionWrapper = DatabaseConnectionManager.GetConnection();
                    }
                    catch
                    {
                    }

                    // Cached videos are snapshotted before the scan so they can be compared with
                    // what the scan leaves in FileCache.
                    Video[] cachedVideos = Put.Io.Client.Android.Code.Classes.Utilities.Caches.MediaDetailsCache.GetInstance().GetAllItems().Select(i => i.MediaFiles).SelectMany(ii => ii).ToArray();

                    // Falls back to the cached directory with id 0, then to a new directory with
                    // id 0.
                    rootDirectory =
                        rootDirectory ??
                        FileCache.GetInstance().Find(0) as Directory ??
                        new Directory(0);

                    EventHandler<List<Video>> SomeVideosRetrievedCallback = (sender, list) => {
                        OnSomeVideosRetrieved(sender, list, connectionWrapper);
                        // Pauses 10 ms after each list of videos has been fully processed.
                        Thread.Sleep(10);
                    };

                    // Root: retrieve all videos, then drop cached videos that no longer exist.
                    if (rootDirectory?.Id == 0)
                    {
                        Put.Io.Client.Android.Code.Classes.Entities.Directory.GetAllVideosSync(SomeVideosRetrievedCallback);

                        // A cached video counts as gone when FileCache no longer holds a Video
                        // under its id; a missing id is looked up as long.MaxValue.
                        Video[] oldVideos = cachedVideos
                            .Where(i => FileCache.GetInstance().Find(i.Id ?? long.MaxValue) as Video == null)
                            .ToArray();
                        foreach (Video old in oldVideos)
                        {
                            if (old == null) continue;
                            old.MediaDetails?.RemoveVideo(old, true, connectionWrapper);
                        }

                    }
                    else
                    {
                        // Below the root, every file is listed and only the videos are passed on.
                        rootDirectory.GetAllFiles((sender, list) =>
                        {
                            List<Video> videos = list.OfType<Video>().ToList();
                            SomeVideosRetrievedCallback(sender, videos);
                        }, true);
                    }

                    // The flag is cleared before OnScanCompleted, so handlers already see
                    // IsScanInProgress as false and may start another scan.
                    MarkScanStatus(false);
                    try
                    {
                        OnScanCompleted?.Invoke(this, EventArgs.Empty);
                    }
                    catch
                    {
                    }
                }
                catch (Exception)
                {
                    // Any failure ends the scan the same way as success, so the flag never stays
                    // set.
                    MarkScanStatus(false);
                    try
                    {
                        OnScanCompleted?.Invoke(this, EventArgs.Empty);
                    }
                    catch
                    {
                    }
                }
                connectionWrapper?.Release();
            }, newRequestId);

            // There wasn't any running. Thus: 
            return true;
        }


        /// <summary>
        /// Processes one list of videos by running every group on its own thread, and returns only
        /// when all groups are done.
        /// </summary>
        private void OnSomeVideosRetrieved(object sender, List<Video> videos, ConnectionWrapper connectionWrapper)
        {
            // Videos are split into InformThreshold groups, each processed on its own thread.
            List<Thread> threads = new List<Thread>();

            // Videos are grouped by position modulo InformThreshold; with 23 videos and a
            // threshold of 10, groups 0 to 2 get three videos each (for example 0, 10 and 20) and
            // groups 3 to 9 get two. An empty list yields no groups and no threads.
            List<Video>[] videoGroups = videos
                .Select((video, i) => new {Index = i, Video = video})
                .GroupBy(i => i.Index % _progress.InformThreshold)
                .Select(i => i.Select(ii => ii.Video).ToList()).ToArray();

            for (int i = 0; i < videoGroups.Length; i++)
            {
                threads.Add(new Thread(objVideoList =>
                {
                    Thread_MediaDetailRetrievalStart(objVideoList, connectionWrapper);
                }));
            }

            for (int i = 0; i < videoGroups.Length; i++)
            {
                Thread thread = threads[i];
                List<Video> videoGroup = videoGroups[i];

                // Each thread receives its group as the start parameter.
                thread.Start(videoGroup);
            }

            foreach (Thread thread in threads)
            {
                // Joining blocks the scan thread, so the next list is handled only after this one
                // is finished; meanwhile all group threads share the same connection wrapper.
                thread.Join();
            }
        }

        private void Thread_MediaDetailRetrievalStart(object objVideoList, ConnectionWrapper connectionWrapper)
        {
            // The cast holds because each thread is started with a List<Video>.
            List<Video> vList = (List<Video>)objVideoList;

            foreach (Video video in vList)
            {
                video.GetMediaDetailsSync(connectionWrapper);
                // Called concurrently from every group thread after each video.
                _progress.Increment();
            }
        }

        #endregion

        #region Private Methods

        #region [Scan]

        /// <summary>
        /// Works as a test-and-set: it returns false when the flag already has the requested value,
        /// so a second StartScan during a running scan fails, and true only when the state actually
        /// changes.
        /// </summary>
        private bool MarkScanStatus(bool scanStarted)
        {
            lock (_lock)
            {
                if (_isScanInProgress == scanStarted) return false;

                _isScanInProgress = scanStarted;
                return true;
            }
        }

        #endregion

        #endregion
    }
}
