/*
 * Restores and clears the app's in-memory cache singletons as a group. LoadupEverything walks a
 * fixed sequence of caches under one static lock and restores each one that reports it has not
 * loaded. CleanupEverything empties a wider set of caches without taking the lock. Both methods
 * swallow any exception.
 */
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Class that helps with the loading of in-memory caches.
    /// </summary>
    class CacheUtilities
    {
        #region Variables & Constants

        /// <summary>
        /// Taken only by LoadupEverything, so two callers cannot interleave their check-and-restore
        /// steps on the same cache.
        /// </summary>
        static readonly object LoadupLock = new object();

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads up every cache the app has.
        /// </summary>
        public static void LoadupEverything()
        {
            // One try covers the whole sequence: if any Restore throws, the caches after it are
            // skipped for this call and the failure is swallowed. A later call retries every cache
            // whose HasLoaded is still false.
            try
            {
                lock (LoadupLock)
                {
                    // Caches that already report HasLoaded are left alone, so repeated calls only
                    // touch caches not yet restored.
                    if (!ImageCache.GetInstance().HasLoaded)
                    {
                        ImageCache.GetInstance().Restore();
                    }

                    if (!FileCache.GetInstance().HasLoaded)
                    {
                        FileCache.GetInstance().Restore();
                    }

                    if (!ZipCache.GetInstance().HasLoaded)
                    {
                        ZipCache.GetInstance().Restore();
                    }

                    if (!UploadCache.GetInstance().HasLoaded)
                    {
                        UploadCache.GetInstance().Restore();
                    }

                    if (!ArchiveRequestCache.GetInstance().HasLoaded)
                    {
                        ArchiveRequestCache.GetInstance().Restore();
                    }

                    if (!FileNameToMediaDetailsRecordsCache.GetInstance().HasLoaded)
                    {
                        FileNameToMediaDetailsRecordsCache.GetInstance().Restore();
                    }

                    if (!MediaDetailsCache.GetInstance().HasLoaded)
                    {
                        MediaDetailsCache.GetInstance().Restore();
                    }

                    if (!RecentlyPlayedMediaCache.GetInstance().HasLoaded)
                    {
                        RecentlyPlayedMediaCache.GetInstance().Restore();
                    }

                    if (!DownloadCache.GetInstance().HasLoaded)
                    {
                        DownloadCache.GetInstance().Restore();
                    }
                }
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Cleans up everything cache-related.
        /// </summary>
        public static void CleanupEverything()
        {
            // No lock is taken here, so this can run alongside LoadupEverything. A throwing
            // RemoveAll stops the caches listed after it from being cleared, and the exception is
            // swallowed.
            try
            {
                FileCache.GetInstance().RemoveAll();
                ImageCache.GetInstance().RemoveAll();
                // TransferCache is cleared here, although LoadupEverything never restores it.
                TransferCache.GetInstance().RemoveAll();
                UploadCache.GetInstance().RemoveAll();
                ZipCache.GetInstance().RemoveAll();
                ArchiveRequestCache.GetInstance().RemoveAll();
                FileNameToMediaDetailsRecordsCache.GetInstance().RemoveAll();
                MediaDetailsCache.GetInstance().RemoveAll();
                RecentlyPlayedMediaCache.GetInstance().RemoveAll();
                DownloadCache.GetInstance().RemoveAll();
            }
            catch
            {
                //ignore
            }
        }
        #endregion
    }
}
