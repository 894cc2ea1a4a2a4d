/*
 * Keeps Zip entries in a dictionary keyed by ZipId and mirrors each change into the Zip table.
 * Restore loads the table and sets HasLoaded. Record, Remove and RemoveAll update the map before
 * the database and log database errors instead of throwing them. A single shared instance comes
 * from GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;
using SQLite;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    internal class ZipCache
    {
        private static ZipCache _instance;
        /// <summary>
        /// A null ZipId is stored under key 0.
        /// </summary>
        private readonly Dictionary<long, Zip> _protectedZipCache;

        public bool HasLoaded { get; internal set; }

        private ZipCache()
        {
            this._protectedZipCache = new Dictionary<long, Zip>();
        }

        /// <summary>
        /// Add throws on a repeated ZipId. The error is then logged, HasLoaded stays false, and the
        /// map keeps the rows added before it.
        /// </summary>
        public void Restore()
        {
            ConnectionWrapper connectionWrapper = null;

            try
            {
                this._protectedZipCache.Clear();

                connectionWrapper = DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.CreateTable<Zip>();

                List<Zip> trackedConnectionEntries = connectionWrapper.Connection.Query<Zip>("SELECT * FROM Zip");
                foreach (Zip trackedConnectionEntry in trackedConnectionEntries)
                {
                    this._protectedZipCache.Add(trackedConnectionEntry.ZipId.GetValueOrDefault(), trackedConnectionEntry);
                }

                this.HasLoaded = true;
            }
            catch (Exception exception)
            {
                Logger.Instance.Log("An unexpected error was thrown while attempting to restore the ZipCache.", exception);
            }

            if (connectionWrapper != null)
            {
                connectionWrapper.Release();
            }

        }

        /// <summary>
        /// An existing entry takes on zipEntry's data in place, but the argument itself is what
        /// gets written and returned.
        /// </summary>
        public Zip Record(Zip zipEntry)
        {
            long zipId = zipEntry.ZipId.GetValueOrDefault();
            if (this._protectedZipCache.ContainsKey(zipId))
            {
                this._protectedZipCache[zipId].Update(zipEntry);
            }
            else
            {
                this._protectedZipCache.Add(zipId, zipEntry);
            }

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.InsertOrReplace(zipEntry);
            }
            catch (Exception exception)
            {
                Logger.Instance.Log("An unexpected error was thrown attempting to record a Zip entry.", exception);
            }

            if (connectionWrapper != null)
            {
                connectionWrapper.Release();
            }

            return zipEntry;
        }

        /// <summary>
        /// The indexer throws for a missing key; the exception is caught and null is returned.
        /// </summary>
        public Zip Find(long zipId)
        {
            try
            {
                return this._protectedZipCache[zipId];
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Deletes the row by ZipId even when the map had no entry for it.
        /// </summary>
        public void Remove(long zipId)
        {
            this._protectedZipCache.Remove(zipId);

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.Execute("DELETE FROM Zip WHERE ZipId=?", zipId);
            }
            catch (Exception exception)
            {
                Logger.Instance.Log("An unexpected error was thrown attempting to record a Zip entry.", exception);
            }

            if (connectionWrapper != null)
            {
                connectionWrapper.Release();
            }
        }

        /// <summary>
        /// Clears HasLoaded and the map, then empties the Zip table but keeps it.
        /// </summary>
        public void RemoveAll()
        {
            this.HasLoaded = false;
            this._protectedZipCache.Clear();

            ConnectionWrapper connectionWrapper = null;
            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();
                connectionWrapper.Connection.DeleteAll<Zip>();
            }
            catch (Exception exception)
            {
                Logger.Instance.Log("An unexpected error was thrown attempting to delete all the Zip entries.", exception);
            }

            if (connectionWrapper != null)
            {
                connectionWrapper.Release();
            }
        }

        /// <summary>
        /// Returns a new array, so callers can change it without affecting the map.
        /// </summary>
        public Zip[] GetAllZips()
        {
            return this._protectedZipCache.Select(i => i.Value).ToArray();
        }


        public static ZipCache GetInstance()
        {
            return _instance ?? (_instance = new ZipCache());
        }
    }
}
