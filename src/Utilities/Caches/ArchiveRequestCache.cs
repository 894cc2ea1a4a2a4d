/*
 * Keeps archive requests in a thread-safe in-memory dictionary keyed by RequestId and mirrors each
 * change to the ArchiveRequest SQLite table. GetInstance hands out one lazily created shared
 * object. Restore refills the dictionary from the table and sets HasLoaded, so Find and
 * GetAllArchiveRequests, which read memory only, see nothing before it runs. Record, Remove and
 * RemoveAll change memory first and then the database; database errors are logged and swallowed,
 * so memory and table can drift apart.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    class ArchiveRequestCache
    {
        private static ArchiveRequestCache _instance;
        private readonly ConcurrentDictionary<long, ArchiveRequest> _archiveRequestCache;
        /// <summary>
        /// True only after a Restore that finished without throwing; RemoveAll sets it back to
        /// false.
        /// </summary>
        public bool HasLoaded { get; internal set; }

        private ArchiveRequestCache()
        {
            _archiveRequestCache = new ConcurrentDictionary<long, ArchiveRequest>();
            HasLoaded = false;
        }

        public void Restore()
        {
            ConnectionWrapper connection = null;

            try
            {
                // Clearing first means a failed restore leaves the dictionary empty or partly
                // filled, with HasLoaded unchanged.
                _archiveRequestCache.Clear();

                connection = DatabaseConnectionManager.GetConnection();
                // Creates the table when it is absent, so the SELECT below does not fail on a
                // fresh database.
                connection.Connection.CreateTable<ArchiveRequest>();
                List<ArchiveRequest> results = connection.Connection.Query<ArchiveRequest>("SELECT * FROM ArchiveRequest");

                foreach (ArchiveRequest request in results)
                {
                    _archiveRequestCache.AddOrUpdate(request.RequestId, request, (id, oldEntry) => request);
                }

                HasLoaded = true;
            }
            catch (System.Exception e)
            {
                Logger.Instance.Log($"An unexpected error was thrown while attempting to restore the ArchiveRequestCache.", e);
            }

            // Sits outside the try so the connection is released whether or not the query threw;
            // it stays null when GetConnection itself failed.
            connection?.Release();
        }

        public ArchiveRequest Record(ArchiveRequest request)
        {
            long requestId = request.RequestId;

            // An id already in memory returns the argument untouched, without replacing the cached
            // entry or writing the row, so Record cannot update an existing request.
            if(_archiveRequestCache.ContainsKey(requestId))
            {
                return request;
            }

            _archiveRequestCache.AddOrUpdate(requestId, request, (id, oldRequest) => request);

            ConnectionWrapper connection = null;

            try
            {
                connection = DatabaseConnectionManager.GetConnection();
                // InsertOrReplace matches on the [PrimaryKey] RequestId, so a row left in the
                // table is overwritten rather than duplicated.
                connection.Connection.InsertOrReplace(request);
            }
            catch (System.Exception e)
            {
                Logger.Instance.Log($"An unexpected error was thrown attempting to record a ArchiveRequest entry.", e);
            }

            connection?.Release();

            return request;
        }

        public ArchiveRequest Find(long requestId)
        {
            try
            {
                // The indexer throws for an unknown id; the empty catch turns that into a null
                // result.
                return _archiveRequestCache[requestId];
            }
            catch { }

            return null;
        }

        public void Remove(long requestId)
        {
            // The entry leaves memory even if the database delete below then fails.
            _archiveRequestCache.Remove(requestId, out ArchiveRequest request);

            ConnectionWrapper connection = null;

            try
            {
                connection = DatabaseConnectionManager.GetConnection();
                connection.Connection.Execute("DELETE FROM ArchiveRequest WHERE RequestId=?", requestId);
            }
            catch (System.Exception e)
            {
                Logger.Instance.Log($"An unexpected error was thrown attempting to record a ArchiveRequest entry.", e);
            }

            connection?.Release();
        }

        public void RemoveAll()
        {
            HasLoaded = false;
            _archiveRequestCache.Clear();

            ConnectionWrapper connection = null;

            try
            {
                connection = DatabaseConnectionManager.GetConnection();
                connection.Connection.DeleteAll<ArchiveRequest>();
            }
            catch (System.Exception e)
            {
                Logger.Instance.Log($"An unexpected error was thrown attempting to delete all the ArchiveRequest entries.", e);
            }

            connection?.Release();
        }

        public ArchiveRequest[] GetAllArchiveRequests()
        {
            return _archiveRequestCache.Select(i => i.Value).ToArray();
        }

        /// <summary>
        /// Created on first call, with no locking.
        /// </summary>
        public static ArchiveRequestCache GetInstance()
        {
            return _instance ?? (_instance = new ArchiveRequestCache());
        }
    }
}
