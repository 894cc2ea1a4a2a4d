/*
 * Answers in-app file searches from an in-memory copy of every file, held in one lazily created
 * shared instance. A search on an empty copy loads it synchronously on the caller's thread. Once
 * the copy is filled, a search may start a background refresh while it searches the current list.
 * Three separate locks guard the updating flag, the file list and the last query, so each value is
 * read and written whole, but no step that combines them is atomic. Matching is plain substring
 * tests on lower-cased file names.
 */
using System;
using System.Linq;
using System.Threading;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public class SearchCache
    {
        /// <summary>
        /// Set while UpdateCache runs, so searches neither start a second load nor wait behind one.
        /// </summary>
        private bool _isCacheUpdating;
        private DateTime _lastUpdateTime = DateTime.MinValue.AddHours(1);
        private DateTime _lastQueryTime = DateTime.MinValue;
        private System.Collections.Generic.List<Put.Io.Client.Android.Code.Classes.Entities.File> _listOfFiles = new System.Collections.Generic.List<Put.Io.Client.Android.Code.Classes.Entities.File>();

        private string _lastQuery = "";

        private readonly object _lockCacheUpdateStatus = new object();
        private readonly object _lockListOfFiles = new object();
        private readonly object _lockLastQuery = new object();

        public static SearchCache Instance => _instance ?? (_instance = new SearchCache());
        private static SearchCache _instance;

        class SearchResultDetail
        {
            public readonly Put.Io.Client.Android.Code.Classes.Entities.File SearchedFile;
            public readonly int MatchScore;

            public SearchResultDetail(Put.Io.Client.Android.Code.Classes.Entities.File searchedFile, int matchScore)
            {
                this.SearchedFile = searchedFile;
                this.MatchScore = matchScore;
            }
        }

        public class PendingSearchResultRetrievalException : Exception { }

        /// <summary>
        /// query is passed by reference because on a cold cache it can be replaced by the last
        /// query stored by any caller; the caller then learns which query the results belong to.
        /// </summary>
        public System.Collections.Generic.List<Put.Io.Client.Android.Code.Classes.Entities.File> GetSearchResults(ref string query)
        {
            if (this.IsCacheEmpty())
            {
                this.SetLastQuery(query);

                //Cache is empty, update it
                if (!this.IsCacheUpdating()) //Cache is not being updated, update it
                {
                    this.UpdateCache();
                }
                else
                {
                    // Another thread is already loading the empty cache, so the caller gets this
                    // exception instead of an empty list and has to search again later.
                    throw new PendingSearchResultRetrievalException();
                }

                // Another caller may have stored a newer query while this thread was loading, so
                // the newest query is the one searched.
                query = this.GetLastQuery();
            }
            else
            {
                //Make sure that cache is up to date
                if (this.ShouldUpdateCache() && !this.IsCacheUpdating())
                {
                    // The refresh runs on the thread pool, so the current search returns at once
                    // from the old list; the next search picks up the new list.
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        try
                        {
                            UpdateCache();
                        }
                        catch (Exception)
                        {
                            // The current list stays in use; a later search tries the refresh again.
                        }
                    });
                }
            }

            //Return results
            return this.PerformSearch(query);

        }

        private System.Collections.Generic.List<Put.Io.Client.Android.Code.Classes.Entities.File> PerformSearch(string query)
        {
            // Set before matching, while ShouldUpdateCache was checked earlier, so a background
            // refresh depends on the previous search being more than ten seconds old, not the
            // current one.
            this._lastQueryTime = DateTime.Now;

            var list = this.GetListOfFiles();
            var resultsList = new System.Collections.Generic.List<SearchResultDetail>();
            // Example: "the.big-show" splits into "the", "big" and "show". Empty pieces from
            // repeated separators are dropped, so a query made only of separators has no parts and
            // then matches every file.
            var searchParts = query.Split(new[] { ' ', '\t', '.', '-', ';' }).Select(i => i.ToLower()).Where(i => !string.IsNullOrWhiteSpace(i)).ToArray();
            foreach (var file in list)
            {
                var isMatch = Matches(file.FileName, searchParts);
                if (isMatch)
                {
                    // Every match gets the same score, so the ordering below keeps the cache's
                    // list order.
                    resultsList.Add(new SearchResultDetail(file, 10));
                }
            }

            return resultsList.OrderByDescending(i => i.MatchScore).Select(i => i.SearchedFile).ToList();
        }

        private bool Matches(string textToMatch, string[] segments)
        {
            textToMatch = textToMatch.ToLower();
            // A file matches only when every part appears somewhere in its lower-cased name, in
            // any order, so "show big" still matches "The Big Show".
            return segments.All(i => textToMatch.Contains(i));
        }

        private bool ShouldUpdateCache()
        {
            const uint cacheUpdateIntervalInSeconds = 60;
            const uint lastQueryThreshold = 10;
            // True only when the list is over a minute old and no search has run in the last ten
            // seconds, so a user typing quickly doesn't set off refreshes.
            return (DateTime.Now > this._lastUpdateTime.AddSeconds(cacheUpdateIntervalInSeconds)) &&
                    (DateTime.Now > this._lastQueryTime.AddSeconds(lastQueryThreshold));
        }

        private bool IsCacheUpdating()
        {
            lock (this._lockCacheUpdateStatus)
            {
                return this._isCacheUpdating;
            }
        }

        private void UpdateCacheUpdateStatus(bool status)
        {
            lock (this._lockCacheUpdateStatus)
            {
                this._isCacheUpdating = status;
            }
        }

        private void UpdateCache()
        {
            // A second loader returns at once instead of fetching all files again.
            if (this.IsCacheUpdating()) return;

            this.UpdateCacheUpdateStatus(true);

            try
            {
                var allFiles = Put.Io.Client.Android.Code.Classes.Entities.Directory.GetAllFilesSync();

                lock (this._lockListOfFiles)
                {
                    // The whole list reference is swapped, so a search already holding the old
                    // list keeps working on it unchanged.
                    this._listOfFiles = allFiles;
                    this._lastUpdateTime = DateTime.Now;
                }
            }
            finally
            {
                // The flag is cleared even when fetching throws; otherwise later searches would
                // see a load that never ends and would never retry.
                this.UpdateCacheUpdateStatus(false);
            }
        }

        private System.Collections.Generic.List<Put.Io.Client.Android.Code.Classes.Entities.File> GetListOfFiles()
        {
            lock (this._lockListOfFiles)
            {
                return this._listOfFiles;
            }
        }

        private bool IsCacheEmpty()
        {
            lock (this._lockListOfFiles)
            {
                return !this._listOfFiles.Any();
            }
        }

        private void SetLastQuery(string query)
        {
            lock (this._lockLastQuery)
            {
                this._lastQuery = query;
            }
        }

        private string GetLastQuery()
        {
            lock (this._lockLastQuery)
            {
                return this._lastQuery;
            }
        }
    }
}
