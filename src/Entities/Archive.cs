/*
 * Archive is a File that asks the service to extract it and polls the state of extractions,
 * reporting through static events raised from thread-pool work. Extract posts this file's id,
 * finds the extraction listing it, raises OnArchiveExtractRequestReceived and records an
 * ArchiveRequest in ArchiveRequestCache. GetAllExtractions fetches every extraction and raises
 * OnExtractionDetailsReceived. It then matches finished ones to cached requests for
 * OnExtractionsCompleted and drops finished ids from the cache. Both set a fresh request id on the
 * caller's container before queuing work, and every event carries that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    [Register("putio.client.android.code.classes.entities.Archive")]
    internal class Archive : File
    {
        /// <summary>
        /// Raised once per Extract call from a thread-pool thread, with a null request on any
        /// failure.
        /// </summary>
        public delegate void ArchiveExtractRequestReceivedEventHandler(Archive sender, Utilities.Caches.ArchiveRequest requestDetails, RemoteActionStatus actionStatus, long requestId);

        /// <summary>
        /// The events are static, so every subscriber receives the results of every Archive's calls
        /// and must filter them by requestId.
        /// </summary>
        public static event ArchiveExtractRequestReceivedEventHandler OnArchiveExtractRequestReceived;

        public delegate void ExtractionDetailsReceivedEventHandler(List<Extraction> extractions, RemoteActionStatus actionStatus, long requestId);

        public static event ExtractionDetailsReceivedEventHandler OnExtractionDetailsReceived;
        
        /// <summary>
        /// Carries the cached requests whose extraction finished, each with Status copied from the
        /// service.
        /// </summary>
        public delegate void ExtractionsCompletedEventHandler(List<ArchiveRequest> extractions, long requestId);

        public static event ExtractionsCompletedEventHandler OnExtractionsCompleted;

        public Archive() : base()
        {
        }

        public Archive(long id) : base(id)
        {
        }

        public Archive(JObject jsonObject) : base(jsonObject)
        {
        }

        /// <summary>
        /// Parses the JSON into a fresh Archive rather than into this object, then hands it to the
        /// Update overload that takes an entity.
        /// </summary>
        public override bool Update(JObject jsonObject)
        {
            Archive entity = new Archive();
            entity.Deserialize(jsonObject);

            return Update(entity);
        }

        /// <summary>
        /// A null container means no request is made and no event is raised. Otherwise the id is
        /// set on the container before the work is queued, so the caller knows it before any event
        /// can carry it.
        /// </summary>
        public void Extract(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
                return;

            long requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            Utilities.Utilities.LogEntityUpdateOperation(GetType());
            System.Threading.ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());

                    string url = "https://api.put.io/v2/files/extract";
                    // Doubled braces are literal braces in string.Format. For Id 42 the body is
                    // {"user_file_ids":"42","exclude_ids":"","cursor":null}, and a null Id leaves
                    // the ids string empty.
                    string postData = string.Format("{{\"user_file_ids\":\"{0}\",\"exclude_ids\":\"\",\"cursor\":null}}", Id);

                    var results = Utilities.Utilities.DoPost(url, postData, PostType.Json, false, true);
                    if (results.ConnectionObject.ResponseCode == Java.Net.HttpStatus.Ok && results.ActionStatus)
                    {
                        var root = JObject.Parse(results.DataRead);
                        // The status text is trimmed and lowercased before comparing, so "OK" and
                        // " ok " both count.
                        var status = root.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                        if (status)
                        {
                            var extractionsArray = root.GetValue("extractions").ToArray();
                            var allExtractions = extractionsArray.Select(i => RemoteEntityFactory.ParseArchiveRequest(i.Value<JObject>())).ToList();

                            // Picks the first extraction whose Files array contains this file's
                            // id, with a null Id compared as 0.
                            var extraction = allExtractions.FirstOrDefault(i => Array.Exists(i.Files, value => value == Id.GetValueOrDefault()));
                            if (extraction != null)
                            {
                                // RequestId holds the service's extraction id, which
                                // GetAllExtractions later matches against; ParentDirectoryId is 0
                                // when ParentId is null.
                                var extractionRequest = new ArchiveRequest()
                                {
                                    RequestId = extraction.Id.GetValueOrDefault(),
                                    FileName = extraction.Name,
                                    ParentDirectoryId = ParentId.GetValueOrDefault(),
                                    SourceFileReference = Id
                                };

                                // Subscriber exceptions are swallowed here so the request is still
                                // recorded in the cache and the outer catch does not raise a
                                // second event with Failed.
                                try
                                {
                                    OnArchiveExtractRequestReceived?.Invoke(this, extractionRequest, RemoteActionStatus.Success, (long)rId);
                                }
                                catch
                                {
                                    // Ignored
                                }

                                Utilities.Caches.ArchiveRequestCache.GetInstance().Record(extractionRequest);

                                // Returns before the logging and fallback event below, so a
                                // success raises the event exactly once.
                                return;
                            }
                        }
                    }

                    Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());
                    // Reached when the HTTP code is not OK, ActionStatus is false, status is not
                    // "ok" or no extraction lists this file. The request is then null, and the
                    // status comes from the connection.
                    OnArchiveExtractRequestReceived?.Invoke(this, null, Utilities.Utilities.GetActionStatus(results.ConnectionObject), (long)rId);
                }
                catch (Exception ex)
                {
                    Utilities.Utilities.LogEntityFailedNetworkOperation(GetType(), ex);
                    OnArchiveExtractRequestReceived?.Invoke(this, null, RemoteActionStatus.Failed, (long)rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Uses the same request-id handshake as Extract, but fetches every extraction and
        /// reconciles the result with ArchiveRequestCache.
        /// </summary>
        public static void GetAllExtractions(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
                return;

            long requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            Utilities.Utilities.LogEntityUpdateOperation(typeof(Archive));
            System.Threading.ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    Utilities.Utilities.LogEntityAttemptedNetworkOperation(typeof(Archive));

                    // This GET carries the user token in the query string.
                    string url = "https://api.put.io/v2/files/extract?oauth_token=" + Utilities.Utilities.GetUserToken();

                    var results = Utilities.Utilities.DoGet(url);
                    if (results.ConnectionObject.ResponseCode == Java.Net.HttpStatus.Ok && results.ActionStatus)
                    {
                        var root = JObject.Parse(results.DataRead);
                        var status = root.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                        if (status)
                        {
                            var extractionsArray = root.GetValue("extractions").ToArray();
                            var allExtractions = extractionsArray.Select(i => RemoteEntityFactory.ParseArchiveRequest(i.Value<JObject>())).ToList();

                            // Only these two exact, case-sensitive strings count as finished, so a
                            // request with any other status stays in the cache for the next poll.
                            var completedExtractions = allExtractions
                                .Where(i => i.StatusString == "ERROR" || i.StatusString == "EXTRACTED").ToList();

                            var existingArchiveRequests = Utilities.Caches.ArchiveRequestCache.GetInstance().GetAllArchiveRequests().ToArray();
                            var existingArchiveRequestsWithExtractions = new List<ArchiveRequest>();
                            foreach (var extractionRequest in existingArchiveRequests)
                            {
                                // Matches on the extraction id that Extract saved as RequestId.
                                var matchingExtraction = completedExtractions.FirstOrDefault(i => i.Id == extractionRequest.RequestId);
                                if (matchingExtraction != null)
                                {
                                    extractionRequest.Status = matchingExtraction.StatusString;

                                    existingArchiveRequestsWithExtractions.Add(extractionRequest);
                                }
                            }

                            try
                            {
                                // Receives every extraction, finished or not, before the
                                // completed-only event below. Each event call is guarded so a
                                // throwing subscriber does not stop the cache cleanup.
                                OnExtractionDetailsReceived?.Invoke(allExtractions, RemoteActionStatus.Success, (long)rId);
                            }
                            catch
                            {
                                // Ignored
                            }

                            try
                            {
                                // Raised only when at least one cached request has finished.
                                if (existingArchiveRequestsWithExtractions.Any())
                                {
                                    OnExtractionsCompleted?.Invoke(existingArchiveRequestsWithExtractions, (long)rId);
                                }
                            }
                            catch
                            {
                                // Ignored
                            }

                            // Removes the id of every finished extraction, including ids that were
                            // never cached; a null id is removed as 0.
                            foreach (var extraction in completedExtractions)
                            {
                                Utilities.Caches.ArchiveRequestCache.GetInstance().Remove(extraction.Id.GetValueOrDefault());
                            }

                            return;
                        }
                    }

                    Utilities.Utilities.LogEntitySuccessfulNetworkOperation(typeof(Archive));
                    // The fallback passes a null list; no completion event is raised, and the
                    // cache is left unchanged.
                    OnExtractionDetailsReceived?.Invoke(null, Utilities.Utilities.GetActionStatus(results.ConnectionObject), (long)rId);
                }
                catch (Exception ex)
                {
                    Utilities.Utilities.LogEntityFailedNetworkOperation(typeof(Archive), ex);
                    OnExtractionDetailsReceived?.Invoke(null, RemoteActionStatus.Failed, (long)rId);
                }
            }, requestId);
        }
    }
}
