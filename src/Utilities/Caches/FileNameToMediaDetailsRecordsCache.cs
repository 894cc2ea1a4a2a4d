/*
 * Maps a video file name to the id of its media details, holding the pairs in a process-wide
 * ConcurrentDictionary and storing them in the FileNameToMediaDetailsRecords table. Restore loads
 * the table into memory. Record adds or refreshes a pair and writes it to the database only when
 * it is new or changed. Find and Any answer from memory alone, and RemoveAll empties both memory
 * and table and logs, rather than hides, database errors.
 */
using Put.Io.Client.Android.Code.Classes.Entities;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    internal class FileNameToMediaDetailsRecordsCache
    {
        private static FileNameToMediaDetailsRecordsCache _instance;
        private readonly ConcurrentDictionary<string, FileNameToMediaDetailsRecords> _cache;

        public bool HasLoaded { get; internal set; }

        private FileNameToMediaDetailsRecordsCache()
        {
            _cache = new ConcurrentDictionary<string, FileNameToMediaDetailsRecords>();
            HasLoaded = false;
        }

        public bool Any()
        {
            // Reflects memory only, so this is false before Restore has run even when rows are
            // stored.
            return _cache.Any();
        }

        public void Restore()
        {
            ConnectionWrapper connectionWrapper = null;
            try
            {
                _cache.Clear();

                connectionWrapper = DatabaseConnectionManager.GetConnection();
                var connection = connectionWrapper.Connection;

                // Creates the table when it is missing, so the query below works on a fresh
                // database.
                connection.CreateTable<FileNameToMediaDetailsRecords>();

                var results =
                    connection.Query<FileNameToMediaDetailsRecords>(
                        "SELECT * FROM FileNameToMediaDetailsRecords");

                foreach (var entry in results)
                {
                    // Rows sharing a FileName overwrite each other, so the last row read wins.
                    _cache.AddOrUpdate(entry.FileName, entry, (key, oldValue) => entry);
                }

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
            HasLoaded = false;
            _cache.Clear();

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.DeleteAll<FileNameToMediaDetailsRecords>();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(
                    "An unexpected error was thrown attempting to delete all the FileNameToMediaDetailsRecords entries.",
                    ex);
            }

            connectionWrapper?.Release();
        }

        public FileNameToMediaDetailsRecords Record(Video video, MediaDetails item,
            ConnectionWrapper sentConnectionWrapper = null)
        {
            if (video == null || item == null)
            {
                return null;
            }

            // A missing file name or ImdbId falls back to the same placeholder text, so all such
            // videos share one entry.
            var fileName = video.FileName ?? "Unknown";
            FileNameToMediaDetailsRecords foundRecord = new FileNameToMediaDetailsRecords
            {
                FileName = fileName,
                MediaDetailId = item.ImdbId ?? "Unknown",
            };

            var shouldSaveToDatabase = true;
            if (_cache.ContainsKey(fileName))
            {
                var newRecord = foundRecord;
                foundRecord = _cache[fileName];
                // The cached object is updated in place from the new values, and its return value
                // decides whether the database is touched, so an unchanged pair costs no write.
                shouldSaveToDatabase = foundRecord.Update(newRecord);
            }
            else
            {
                foundRecord =
                    _cache.AddOrUpdate(fileName, foundRecord, (key, oldValue) => foundRecord);
            }

            if (shouldSaveToDatabase)
            {
                // The optional connection wrapper is passed on unchanged to the database helper.
                Utilities.AddOrUpdateDatabaseEntry(foundRecord, sentConnectionWrapper);
            }

            return foundRecord;
        }

        public FileNameToMediaDetailsRecords Find(string fileName)
        {
            try
            {
                // The indexer throws for an unknown or null name, and the catch turns that into a
                // null result.
                return _cache[fileName];
            }
            catch
            {
                // Ignore any errors here.
            }

            return null;
        }

        public static FileNameToMediaDetailsRecordsCache GetInstance()
        {
            return _instance ?? (_instance = new FileNameToMediaDetailsRecordsCache());
        }
    }
}
