/*
 * Tracks request ids so a caller can tell which asynchronous reply belongs to its latest request,
 * and carries those ids and search results across Android state bundles. RequestIdContainer keeps
 * only the newest id. RequestIdListContainer keeps every id it is given, in insertion order.
 * SearchResults pairs a query with its files. All three write bundle keys prefixed with their
 * class name and the caller's identifier, so several instances can share one bundle when
 * identifiers differ; each restore must use the identifier of the matching save.
 */
using System;
using System.Linq;
using Android.OS;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Holds at most one id; null means nothing has been requested yet.
    /// </summary>
    internal class RequestIdContainer : IRequestIdContainer
    {
        private long? _requestId;

        public RequestIdContainer()
        {
            this._requestId = null;
        }

        public long? GetRequestId()
        {
            return this._requestId;
        }

        public void SetRequestId(long requestId)
        {
            // An id lower than the stored one is ignored, so a late older request can't replace a
            // newer one. When nothing is stored, the comparison with null is false and the id is
            // taken. Example: with 7 stored, SetRequestId(5) keeps 7 and SetRequestId(9) stores 9.
            if (this._requestId > requestId)
            {
                return;
            }

            this._requestId = requestId;
        }

        public void SaveToBundle(Bundle bundle, string identifier)
        {
            // With no id nothing is written, so a later restore finds no key and goes back to
            // null.
            if (this._requestId == null) return;

            bundle.PutLong("RequestIdContainer." + identifier + ".value", this._requestId.Value);
        }

        public void RestoreFromBundle(Bundle bundle, string identifier)
        {
            if (bundle == null) return;

            // Restoring always overwrites the current id, with null when the key is absent.
            this._requestId = !bundle.ContainsKey("RequestIdContainer." + identifier + ".value") ?
                (long?)null :
                bundle.GetLong("RequestIdContainer." + identifier + ".value");
        }
    }

    /// <summary>
    /// Keeps every id passed in, in arrival order, so several requests can be outstanding at once;
    /// GetRequestId reports the most recently added one, or null when the list is empty.
    /// </summary>
    public class RequestIdListContainer : IRequestIdContainer
    {
        private readonly System.Collections.Generic.List<long> _requestIds;

        public RequestIdListContainer()
        {
            this._requestIds = new System.Collections.Generic.List<long>();
        }

        public long? GetRequestId()
        {
            if (!this._requestIds.Any()) return null;

            return this._requestIds.Last();
        }

        public long[] GetRequestIds()
        {
            return this._requestIds.ToArray();
        }

        public void SetRequestId(long requestId)
        {
            this._requestIds.Add(requestId);
        }

        public bool Exists(long requestId)
        {
            return this._requestIds.Contains(requestId);
        }

        public bool RemoveIfExists(long requestIds)
        {
            try
            {
                // Remove drops only the first occurrence, so an id added twice needs two calls.
                return this._requestIds.Contains(requestIds) && this._requestIds.Remove(requestIds);
            }
            catch { return false; }
        }

        public void SaveToBundle(Bundle bundle, string identifier)
        {
            // The count is stored separately because entries are written as numbered keys value_0
            // to value_(count-1), and restore needs to know how many to read.
            bundle.PutInt("RequestIdListContainer." + identifier + ".ContainerSize", this._requestIds.Count);
            for (int i = 0; i < this._requestIds.Count; i++)
            {
                long tmpId = this._requestIds[i];
                bundle.PutLong($"RequestIdListContainer.{identifier}.value_{i}", tmpId);
            }
        }

        public void RestoreFromBundle(Bundle bundle, string identifier)
        {
            if (bundle == null) return;

            var containerSize = bundle.ContainsKey("RequestIdListContainer." + identifier + ".ContainerSize") ?
                bundle.GetInt("RequestIdListContainer." + identifier + ".ContainerSize") :
                0;

            // Restored ids are appended to the list as it stands. Missing entries and ids of zero
            // or below are skipped, so a saved list of 3, 0, 8 restores as 3, 8.
            for (int i = 0; i < containerSize; i++)
            {
                var tmpId = bundle.ContainsKey($"RequestIdListContainer.{identifier}.value_{i}") ?
                    bundle.GetLong($"RequestIdListContainer.{identifier}.value_{i}") :
                    -1;

                if (tmpId > 0)
                {
                    this._requestIds.Add(tmpId);
                }
            }
        }

        public void Clear()
        {
            this._requestIds.Clear();
        }

        public int Count => this._requestIds.Count;
    }

    /// <summary>
    /// Snapshot of one search: the query text and the files it matched.
    /// </summary>
    public class SearchResults
    {
        public readonly string Query;
        public readonly System.Collections.Generic.List<Put.Io.Client.Android.Code.Classes.Entities.File> Files;

        public SearchResults(string query, System.Collections.Generic.List<Put.Io.Client.Android.Code.Classes.Entities.File> files)
        {
            this.Query = query;
            this.Files = files;
        }

        public void PutIntoBundle(Bundle state, string prefix)
        {
            state.PutString(prefix + ".Query", this.Query);
            // Only file ids are saved; files without an id are left out.
            state.PutLongArray(prefix + ".FileList", this.Files.Where(i => i.Id != null).Select(i => i.Id.Value).ToArray());
        }

        public static SearchResults CreateFromBundle(Bundle state, string prefix)
        {
            var qPrefix = prefix + ".Query";
            var flPrefix = prefix + ".FileList";

            // Returns null unless both the query and the id list were saved under this prefix.
            if (!state.ContainsKey(qPrefix) || !state.ContainsKey(flPrefix)) return null;

            var query = state.GetString(qPrefix);
            var idsList = state.GetLongArray(flPrefix);

            // Each id is looked up in the file cache, and ids it no longer knows are dropped, so
            // the restored list can be shorter than the saved one.
            var files = idsList.Select(i => Put.Io.Client.Android.Code.Classes.Utilities.Caches.FileCache.GetInstance().Find(i)).Where(i => i != null).ToList();

            return new SearchResults(query, files);
        }
    }
}
