/*
 * Keeps downloads in a process-wide, thread-safe dictionary keyed by DownloadId and mirrors them
 * in the Download table of the local SQLite database. Restore fills memory from the database and
 * must run first. AddDownloadDetail, Find, Remove and GetAllDownloads then work on the in-memory
 * copy, while Remove, RemoveAll and RecordOnDatabase also change the stored rows. Each database
 * step borrows a connection from DatabaseConnectionManager, releases it afterwards and swallows
 * any exception.
 */
using Put.Io.Client.Android.Code.Classes.Entities;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    internal class DownloadCache
    {
        private readonly ConcurrentDictionary<long, Download> _protectedDownloadCache;
        private static DownloadCache _instance;

        public bool HasLoaded { get; internal set; }

        private DownloadCache()
        {
            _protectedDownloadCache = new ConcurrentDictionary<long, Download>();
        }

        public void Restore()
        {
            ConnectionWrapper connectionWrapper = null;
            try
            {
                // Cleared before the database is read, so a repeated Restore does not keep stale
                // entries; if a later step throws, the cache stays empty or partly filled and
                // HasLoaded is not set.
                _protectedDownloadCache.Clear();

                connectionWrapper = DatabaseConnectionManager.GetConnection();
                var connection = connectionWrapper.Connection;

                var packageInfo = Utilities.GetApplicationPackageInformation();
                var downloadSchemaVersionName =
                    Utilities.GetStringFromPreferences("database.schema.downloads.version_name")?
                        .Trim();
                // A stored version name that differs from the installed one drops the table, and
                // so does the first run, when nothing is stored. Every saved download is therefore
                // lost after an app version change, and CreateTable rebuilds the table from the
                // current Download layout.
                if (downloadSchemaVersionName != packageInfo.VersionName)
                {
                    connection.DropTable<Download>();
                }

                connection.CreateTable<Download>();
                Utilities.SetStringInPreferences("database.schema.downloads.version_name",
                    packageInfo.VersionName);

                var results = connection.Query<Download>("SELECT * FROM Download");
                foreach (var result in results)
                {
                    // Any download that was not completed comes back as NotDownloading after a restart,
                    // because no transfer survives the process.
                    result.DownloadStatus = result.Completed
                        ? Download.Status.Completed
                        : Download.Status.NotDownloading;
                    AddDownloadDetail(result);
                }

                HasLoaded = true;
            }
            catch (Exception)
            {
                // Ignore any errors.
            }

            connectionWrapper?.Release();
        }

        public void AddDownloadDetail(Download downloadDetail, bool shouldUpdate = false,
            bool shouldUpdateDatabase = false)
        {
            // An id already cached keeps its original object, which changes in place through
            // Update only when shouldUpdate is true, so references held elsewhere stay current.
            if (_protectedDownloadCache.ContainsKey(downloadDetail.DownloadId))
            {
                if (shouldUpdate)
                {
                    _protectedDownloadCache[downloadDetail.DownloadId].Update(downloadDetail);
                }
            }
            else
            {
                _protectedDownloadCache.AddOrUpdate(
                    downloadDetail.DownloadId,
                    downloadDetail,
                    (key, oldValue) => downloadDetail);
            }

            // The database write uses the passed instance, not the cached one, and happens even
            // when the cache was left untouched.
            if (shouldUpdateDatabase)
            {
                RecordOnDatabase(downloadDetail);
            }
        }

        public Download Find(long downloadId)
        {
            try
            {
                if (_protectedDownloadCache.TryGetValue(downloadId, out var download))
                {
                    return download;
                }
            }
            catch
            {
                // Ignoring.
            }

            // An absent id gives null rather than an exception.
            return null;
        }

        public void Remove(long downloadId)
        {
            // Ids not in memory return early, so no row is deleted for them.
            if (_protectedDownloadCache.TryGetValue(downloadId, out var download) == false)
            {
                return;
            }

            _protectedDownloadCache.Remove(downloadId, out _);

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                // The row matching the cached instance is deleted after that instance has left
                // memory; a failed delete leaves the row stored while memory no longer holds it.
                connectionWrapper.Connection.Delete(download);
            }
            catch (Exception)
            {
                // Ignore any errors.
            }

            connectionWrapper?.Release();
        }

        public void RemoveAll()
        {
            // HasLoaded reports false until Restore runs again.
            HasLoaded = false;
            _protectedDownloadCache.Clear();

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.DeleteAll<Download>();
            }
            catch (Exception)
            {
                // Ignore any errors.
            }

            connectionWrapper?.Release();
        }

        public void RecordOnDatabase(Download downloadDetails)
        {
            // Returns at once; InsertOrReplace runs later on a thread-pool thread, with the object
            // handed over as work-item state, so the caller cannot tell when or whether it was
            // stored.
            System.Threading.ThreadPool.QueueUserWorkItem(
                objDownloadDetail =>
                {
                    var taskDownloadDetail = (Download)objDownloadDetail;

                    ConnectionWrapper connectionWrapper = null;
                    try
                    {
                        connectionWrapper = DatabaseConnectionManager.GetConnection();
                        connectionWrapper.Connection.InsertOrReplace(taskDownloadDetail,
                            taskDownloadDetail.GetType());
                    }
                    catch
                    {
                        // Ignore any errors.
                    }

                    connectionWrapper?.Release();
                },
                downloadDetails);
        }

        public List<Download> GetAllDownloads()
        {
            // Copies the values into a new list the caller may change freely; the order follows
            // dictionary enumeration and is not guaranteed to match insertion.
            var values = new List<Download>();
            foreach (var keyValuePair in _protectedDownloadCache)
            {
                values.Add(keyValuePair.Value);
            }

            return values;
        }

        public static DownloadCache GetInstance()
        {
            // Creates the single instance on first use.
            return _instance ?? (_instance = new DownloadCache());
        }
    }
}
