/*
 * Runs file searches off the UI thread and reports results through a static event tagged with the
 * request id. GetSearchResults takes a fresh id, records it in the caller's container and queues
 * work. That work picks the engine from the application settings: the remote search API through
 * GetSearchResultsSync, or the local SearchCache. Listeners compare the event's id with their
 * container to ignore replies to requests they no longer track.
 */
using System;
using System.Linq;
using System.Threading;
using Java.Net;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public class SearchHelper
    {
        public delegate void SearchResultsReceivedEventHandler(long requestId, SearchResults searchResults);
        /// <summary>
        /// Raised on a thread-pool thread, so handlers that touch views must switch to the UI
        /// thread themselves.
        /// </summary>
        public static event SearchResultsReceivedEventHandler OnSearchResultsReceived;

        public static void GetSearchResults(string query, RequestIdListContainer requestIdContainer)
        {
            if (requestIdContainer == null) return;

            // The id is recorded before the work is queued, so it is already in the container by
            // the time the event can fire.
            var rid = Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(rid);

            // The id reaches the work item as its state. A pending cache load ends with the event
            // fired with null results, which differs from an empty list meaning nothing matched.
            ThreadPool.QueueUserWorkItem(rId =>
            {
                var requestId = (long)rId;
                try
                {
                    var files = new System.Collections.Generic.List<Entities.File>();
                    var searchProviderType = ApplicationSettings.GetInstance().SearchProviderType;
                    // When the setting matches neither engine, files stays empty and the event
                    // still fires with no matches.
                    if (searchProviderType == (int)ApplicationSettings.SearchEngineType.PutioSearchFunctionality)
                    {
                        // A query that is null or only whitespace skips the search and gives an
                        // empty list.
                        files = string.IsNullOrWhiteSpace(query?.Trim() ?? "")
                            ? new System.Collections.Generic.List<Entities.File>()
                            : GetSearchResultsSync(query);
                    }
                    else if (searchProviderType == (int)ApplicationSettings.SearchEngineType.InAppSearchFunctionality)
                    {
                        // The in-app cache may replace query with a newer one, and that replaced
                        // query is what goes into the SearchResults below.
                        files = string.IsNullOrWhiteSpace(query?.Trim() ?? "")
                            ? new System.Collections.Generic.List<Entities.File>()
                            : SearchCache.Instance.GetSearchResults(ref query);
                    }

                    OnSearchResultsReceived?.Invoke(requestId, new SearchResults(query, files));
                }
                catch (SearchCache.PendingSearchResultRetrievalException)
                {
                    //Not an error condition, wait until another search call with update UI
                    OnSearchResultsReceived?.Invoke(requestId, null);
                }
            }, rid);
        }

        /// <summary>
        /// Fetches results page by page. The first request is a GET with the query and token in the
        /// URL; later pages are POSTs carrying the returned cursor, up to 500 files each. The loop
        /// stops on a failed request, a status other than "ok", a missing cursor or any parse
        /// error, and the pages already collected are returned. A failure on the first request
        /// gives an empty list.
        /// </summary>
        public static System.Collections.Generic.List<Entities.File> GetSearchResultsSync(string query)
        {
            var returnVal = new System.Collections.Generic.List<Entities.File>();
            
            try
            {
                var postUrl = "https://api.put.io/v2/files/search?parent_id=-1&per_page=500&query=" + System.Uri.EscapeDataString(query) + "&oauth_token=" + Utilities.GetUserToken(null);
                var result = Utilities.DoGet(postUrl, null);

                while (result.ActionStatus)
                {
                    try
                    {
                        var statusStr = result.DataRead;
                        if (!result.ActionStatus) return returnVal;

                        var root = JObject.Parse(statusStr);
                        var isSuccessfulStatus = root.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                        if (isSuccessfulStatus)
                        {
                            var filesList = root.GetValue("files").ToArray();
                            var connection = DatabaseConnectionManager.GetConnection();

                            System.Collections.Generic.List<Entities.File> files = new System.Collections.Generic.List<Entities.File>();
                            // Each page is turned into file entities inside one database
                            // transaction, and entries the factory returns as null are dropped.
                            connection.Connection.RunInTransaction(() =>
                            {
                                files = filesList.Select(i => RemoteEntityFactory.ParseFileEntity(i.Value<JObject>(), false, false, connection)).Where(i => i != null).ToList();
                            });

                            returnVal.AddRange(files);
                        }
                        else break;

                        //Check value of cursor
                        if (root.TryGetValue("cursor", out var cursor) && cursor != null)
                        {
                            var cursorValue = cursor.Value<string>();

                            postUrl = "https://api.put.io/v2/files/search/continue";
                            // escapeData false sends the JSON body as written, and the token
                            // travels in the authorization header because this URL carries none.
                            result = Utilities.DoPost(postUrl, "{ \"cursor\" : \"" + cursorValue + "\", \"per_page\" : 500 }", PostType.Json, false, true);
                        }
                        else break;
                    }
                    catch { break; }
                }
            }
            catch { }

            return returnVal;
        }
    }
}
