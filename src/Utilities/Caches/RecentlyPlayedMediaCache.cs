/*
 * Holds the five most recently played videos, newest first, in a list guarded by a static lock,
 * and mirrors each entry in the RecentlyPlayedMedia table. Restore loads the list from the newest
 * stored rows. Record puts a play at the front, trims the list and notifies listeners, and
 * GetAllItems hands out copies. The constructor subscribes to the static file and directory
 * deletion events. A successful remote delete then removes the affected videos from memory and
 * storage and raises OnRecentlyPlayedMediaListUpdated when the list changed.
 */
using Put.Io.Client.Android.Code.Classes.Entities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    /// <summary>
    /// Wrapper class around the Most Recently Watched set of data.
    /// </summary>
    internal class RecentlyPlayedMediaCache
    {
        private readonly List<RecentlyPlayedMedia> _recentlyPlayedCache;
        private static RecentlyPlayedMediaCache _instance;
        /// <summary>
        /// Static, so every access to the list is serialised across threads; Record also writes to
        /// the database and raises its events while holding it.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Gets by whether or not the data comes from the database.
        /// </summary>
        public bool HasLoaded { get; internal set; }

        /// <summary>
        /// Event handler for whenever a single media detail is added.
        /// </summary>
        public static event EventHandler<RecentlyPlayedMedia> OnMediaDetailAdded;

        /// <summary>
        /// Event handler for whenever a single media detail is removed.
        /// </summary>
        public static event EventHandler<RecentlyPlayedMedia> OnMediaDetailRemoved;

        /// <summary>
        /// Event handler for whenever the list is updated, but we do not know how.
        /// </summary>
        public static event EventHandler OnRecentlyPlayedMediaListUpdated;

        private RecentlyPlayedMediaCache()
        {
            _recentlyPlayedCache = new List<RecentlyPlayedMedia>();
            // These handlers stay attached for the life of the instance.
            Entities.Directory.OnFilesDeleted += Directory_OnFilesDeleted;
            Entities.File.OnFileDeleted += File_OnFileDeleted;
        }

        private void File_OnFileDeleted(File sender, RemoteActionStatus actionStatus, long requestId)
        {
            // Any status other than Success leaves the list untouched.
            if (actionStatus != RemoteActionStatus.Success)
            {
                return;
            }

            try
            {
                if (sender is Video video)
                {
                    RemoveFiles(new[] { video });
                }
                else if (sender is Directory directory)
                {
                    // For a deleted directory, every video found in it is removed; a null file
                    // list counts as empty.
                    Video[] files = directory.GetAllExistingFiles()?.OfType<Video>().ToArray() ??
                                    new Video[0];
                    RemoveFiles(files);
                }
            }
            catch
            {
                // Ignore any errors.
            }
        }

        private void Directory_OnFilesDeleted(Directory sender, List<File> filesDeleted,
            RemoteActionStatus actionStatus, long requestedId)
        {
            if (actionStatus != RemoteActionStatus.Success)
            {
                return;
            }

            try
            {
                List<Directory> directories = filesDeleted.OfType<Directory>().ToList();
                List<Video> files = filesDeleted.OfType<Video>().ToList();


                // Videos inside deleted directories are added to the directly deleted ones, so one
                // RemoveFiles call covers both.
                var packagedVideos = directories.Select(i => i.GetAllExistingFiles()).SelectMany(
                    ii => ii).OfType<Video>().ToList();
                if (packagedVideos.Any())
                {
                    files.AddRange(packagedVideos);
                }

                RemoveFiles(files.ToArray());
            }
            catch
            {
                // Ignore any errors.
            }
        }

        private void RemoveFiles(Video[] videos)
        {
            // A video without an Id maps to 0, and Distinct keeps each id once.
            long[] ids = videos.Select(i => i.Id.GetValueOrDefault()).Distinct().ToArray();
            // One placeholder per id: ids 7 and 9 yield "?,?", giving IN (?,?) with the ids bound
            // as parameters.
            var inClause = ids.Select(i => "?").Aggregate((a, b) => a + "," + b);

            var countRemoved = 0;
            lock (Lock)
            {
                countRemoved =
                    _recentlyPlayedCache.RemoveAll(media => ids.Contains(media.FileId));
            }

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                // Runs outside the lock, and stored rows are deleted even when no in-memory entry
                // matched.
                connectionWrapper.Connection.Execute(@"DELETE FROM RecentlyPlayedMedia WHERE FileId in (" + inClause + ")",
                    ids.Cast<object>().ToArray());
            }
            catch
            {
                // Ignore any database issues.
            }

            connectionWrapper?.Release();

            // Listeners are told only when the in-memory list actually changed.
            if (countRemoved <= 0)
            {
                return;
            }

            try
            {
                OnRecentlyPlayedMediaListUpdated?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
                // Ignore any errors.
            }
        }

        public bool Any()
        {
            lock (Lock)
            {
                return _recentlyPlayedCache.Any();
            }
        }

        public void Restore()
        {
            ConnectionWrapper connectionWrapper = null;
            try
            {
                lock (Lock)
                {
                    _recentlyPlayedCache.Clear();

                    connectionWrapper = DatabaseConnectionManager.GetConnection();
                    var connection = connectionWrapper.Connection;

                    connection.CreateTable<RecentlyPlayedMedia>();

                    // Reads at most the 100 newest rows. They arrive newest first, so the first
                    // row seen for a FileId is its latest play and later ones are skipped as
                    // duplicates.
                    var results = connection.Query<RecentlyPlayedMedia>(
                        "SELECT * FROM RecentlyPlayedMedia ORDER BY PlayedAt DESC Limit 100");

                    foreach (var entry in results)
                    {
                        // Entries whose own Restore reports false are skipped and don't count
                        // toward the five.
                        if (!entry.Restore())
                        {
                            continue;
                        }

                        // Only restore 5 entries and ignore duplicates based on file Id.
                        if (_recentlyPlayedCache.Any(existing => existing.FileId == entry.FileId))
                        {
                            continue;
                        }

                        _recentlyPlayedCache.Add(entry);
                        if (_recentlyPlayedCache.Count >= 5) break;
                    }
                }

                // Set only when loading finished without an exception.
                HasLoaded = true;
            }
            catch
            {
                // Ignore any errors.
            }

            connectionWrapper?.Release();
        }

        public void RemoveAll()
        {
            // Memory is cleared before the database, so the list is empty even when the delete
            // fails, and the update event fires only after a successful delete.
            HasLoaded = false;
            lock (Lock)
            {
                _recentlyPlayedCache.Clear();
            }

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.DeleteAll<RecentlyPlayedMedia>();

                OnRecentlyPlayedMediaListUpdated?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(
                    "An unexpected error was thrown attempting to delete all the RecentlyPlayedMedia entries.",
                    ex);
            }

            connectionWrapper?.Release();
        }

        public void ClearAll()
        {
            // Does nothing, not even a database delete, until the cache has been loaded.
            if (!HasLoaded)
            {
                return;
            }

            RemoveAll();

            // By default, since we've cleared the cache, there's no need to try and load anything from the database.
            HasLoaded = true;
        }

        public void Record(Video file, MediaDetails mediaDetails)
        {
            if (file == null || mediaDetails == null)
            {
                return;
            }

            RecentlyPlayedMedia entry = new RecentlyPlayedMedia
            {
                FileId = file?.Id ?? 0,
                File = file,
                MediaDetailId = mediaDetails.ImdbId,
                MediaDetails = mediaDetails,
                PlayedAt = DateTime.Now.Ticks
            };

            Record(entry);
        }

        public void Record(RecentlyPlayedMedia entry)
        {
            lock (Lock)
            {
                // Playing a file already in the list moves it to the front instead of adding a
                // second entry.
                _recentlyPlayedCache.RemoveAll(existing => existing.FileId == entry.FileId);
                _recentlyPlayedCache.Insert(0, entry);

                // The database write and both events run inside the lock, so a handler must not
                // wait on another thread that needs the lock.
                Utilities.AddOrUpdateDatabaseEntry(entry);

                OnMediaDetailAdded?.Invoke(this, entry);

                // Usually the new entry brings the count to six, and the sixth entry is removed
                // from memory and from the database and reported through OnMediaDetailRemoved.
                for (int i = 5; i < _recentlyPlayedCache.Count; i++)
                {
                    RecentlyPlayedMedia removedItem = _recentlyPlayedCache[i];
                    _recentlyPlayedCache.RemoveAt(i);

                    Utilities.DeleteDatabaseEntry(removedItem);

                    OnMediaDetailRemoved?.Invoke(this, removedItem);
                }
            }
        }

        public RecentlyPlayedMedia[] GetAllItems()
        {
            lock (Lock)
            {
                // Returns a copy so callers can enumerate it without holding the lock.
                return _recentlyPlayedCache.ToArray();
            }
        }

        public static RecentlyPlayedMediaCache GetInstance()
        {
            // Creates the single instance, and with it the event subscriptions, on first use.
            return _instance ?? (_instance = new RecentlyPlayedMediaCache());
        }
    }
}
