/*
 * Represents a put.io zip archive that is stored locally through SQLite and refreshed from the
 * put.io v2 API. CreateZip posts file ids to the create endpoint on a thread-pool thread. On an ok
 * status it records a new Zip in ZipCache and raises OnZipCreated. GetZipDetails later fetches
 * that zip by id, merges the JSON reply into this instance through the reflective Update methods
 * while keeping the local-only properties, records it and raises OnZipDetailsReceived. Both calls
 * store a fresh request id in the caller's container before queueing work, and the static events
 * carry that id back from the worker thread so listeners can match the reply to the action.
 */
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using SQLite;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Console = System.Console;


namespace Put.Io.Client.Android.Code.Classes.Entities
{
    [global::Android.Runtime.Register("putio.client.android.code.classes.entities.Zip")]
    internal class Zip : JsonSerializable
    {
        /// <summary>
        /// ZipId is both the SQLite primary key and the zip_id JSON field; it is null after the
        /// parameterless constructor.
        /// </summary>
        [JsonSerializableField(JsonFieldName = "zip_id"), PrimaryKey]
        public long? ZipId { get; set; }

        /// <summary>
        /// These three properties have no JSON attribute, so they hold local state only;
        /// GetZipDetails restores them after each merge because Update would otherwise overwrite
        /// them with a throwaway Zip's values.
        /// </summary>
        public bool ShouldDownload { get; set; }
        public bool Downloaded { get; set; }
        public string ZipName { get; set; }

        [JsonSerializableField(JsonFieldName = "status")]
        public string Status { get; set; }

        [JsonSerializableField(JsonFieldName = "url")]
        public string Url { get; set; }

        public delegate void ZipCreateEventHandler(Zip zip, File[] filesArchived, RemoteActionStatus actionStatus, long requestId);
        public static event ZipCreateEventHandler OnZipCreated;

        public delegate void ZipDetailsReceivedEventHandler(Zip zip, RemoteActionStatus actionStatus, long requestId);
        public static event ZipDetailsReceivedEventHandler OnZipDetailsReceived;


        /// <summary>
        /// These defaults matter: Update(JObject) builds its Zip with this constructor, so
        /// Downloaded false, ShouldDownload true and a null ZipName are what a merge copies unless
        /// the caller restores them.
        /// </summary>
        public Zip()
        {
            Downloaded = false;
            ShouldDownload = true;
        }

        public Zip(long zipId)
        {
            Downloaded = false;
            ZipId = zipId;
            ShouldDownload = true;
        }

        /// <summary>
        /// Deserializes into a throwaway Zip, then copies each differing property onto this one.
        /// Properties that Deserialize does not set keep the throwaway's constructor defaults and
        /// are copied over as well.
        /// </summary>
        protected virtual bool Update(JObject jsonObject)
        {
            Zip zip = new Zip();
            zip.Deserialize(jsonObject);

            return Update(zip);
        }

        /// <summary>
        /// Uses the static object.Equals, so a null on either side is compared without throwing.
        /// Returns true if at least one property changed: a status going from null to ok returns
        /// true, while an identical Zip returns false and leaves this one untouched.
        /// </summary>
        public bool Update(Zip zipDetails)
        {
            bool hasChanged = false;

            foreach (var prop in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).
                   Where(i => i.CanWrite && i.CanRead))
            {
                // determine if property has changed

                var thisValue = prop.GetValue(this);
                var thatValue = prop.GetValue(zipDetails);

                // if different, update

                if (!Equals(thisValue, thatValue))
                {
                    hasChanged = true;
                    prop.SetValue(this, thatValue);
                }
            }

            return hasChanged;
        }

        /// <summary>
        /// A null container ends the call at once, with no request and no event.
        /// </summary>
        public void GetZipDetails(IRequestIdContainer requestIdContainer)
        {
            /**
             * Check for requestId container
             */
            if (requestIdContainer == null)
            {
                return;
            }

            //  Create the request ID
            //  - Used for handling user actions
            //  - Mainly used for attaching requestId values
            //    so that when false positives are thrown by event listeners
            //    we can figure out what user action was actually taken
            long requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            Utilities.Utilities.LogEntityUpdateOperation(typeof(Archive));

            // The request id is passed as work-item state, but this lambda reports the captured
            // requestId local, which holds the same value.
            ThreadPool.QueueUserWorkItem(rId =>
            {
                HttpActionResult result = null;

                try
                {
                    Utilities.Utilities.LogEntityAttemptedNetworkOperation(typeof(Archive));
                    // A null ZipId interpolates as an empty path segment.
                    string url = $"https://api.put.io/v2/zips/{ZipId}?oauth_token=" + Utilities.Utilities.GetUserToken();
                    result = Utilities.Utilities.DoGet(url);

                    // jsonObject stays null when the HTTP call failed; the && checks below stop
                    // before touching it in that case.
                    JObject jsonObject = result.ActionStatus ? JObject.Parse(result.DataRead) : null;

                    // isContent404 is true only when the request succeeded and the reply's status,
                    // trimmed and lower-cased, equals ok.
                    var isContent404 = result.ActionStatus && jsonObject.GetValue("status")
                        .Value<string>().Trim().ToLower() == "ok";

                    // Success also needs a url that is neither the literal False nor blank; a
                    // reply with status ok and url False falls to the failure branch.
                    if (isContent404 && !(jsonObject.GetValue("url").Value<string>().Trim() == "False" || string.IsNullOrWhiteSpace(jsonObject.GetValue("url").Value<string>().Trim())))
                    {
                        //  Keep a copy of values that should not be updated
                        var zipIdBaseValue = ZipId;
                        var zipNameBaseValue = ZipName;
                        var shouldDownloadBaseValue = ShouldDownload;
                        var downloadedBaseValue = Downloaded;

                        Update(jsonObject);

                        //  Restore protected values
                        ZipId = zipIdBaseValue;
                        ZipName = zipNameBaseValue;
                        ShouldDownload = shouldDownloadBaseValue;
                        Downloaded = downloadedBaseValue;

                        // Recorded only after the local values are restored, so the cache receives
                        // the merged and restored state.
                        Utilities.Caches.ZipCache.GetInstance().Record(this);
                        Utilities.Utilities.LogEntitySuccessfulNetworkOperation(typeof(Archive));
                        OnZipDetailsReceived?.Invoke(this, RemoteActionStatus.Success, requestId);
                    }
                    else
                    {
                        Utilities.Utilities.LogEntityFailedNetworkOperation(typeof(Archive));
                        // The failure event still passes this instance, unmerged, with a status
                        // derived from the connection object.
                        OnZipDetailsReceived?.Invoke(this,
                            Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), requestId);
                    }
                }
                catch (Exception ex)
                {
                    Utilities.Utilities.LogEntityFailedNetworkOperation(typeof(Archive), ex);
                    // result is still null when DoGet itself threw, hence the null-conditional
                    // access; a JSON parse error also lands here.
                    OnZipDetailsReceived?.Invoke(this,
                        Utilities.Utilities.GetActionStatus(result?.ConnectionObject, false), requestId);
                }

            }, requestId);
        }

        /// <summary>
        /// A null container returns silently; otherwise the outcome arrives only through
        /// OnZipCreated, raised on a thread-pool thread.
        /// </summary>
        public static void CreateZip(IRequestIdContainer requestIdContainer, bool markDownloadable, params File[] filesToArchive)
        {
            /**
             * Check for requestContainer
             */
            if (requestIdContainer == null)
            {
                return;
            }

            //  Create the request ID
            //  - Used for handling user actions
            //  - Mainly used for attaching requestId values
            //    so that when false positives are thrown by event listeners
            //    we can figure out what user action was actually taken
            long requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            Utilities.Utilities.LogEntityUpdateOperation(typeof(Archive));
            ThreadPool.QueueUserWorkItem(
                rId =>
                {
                    HttpActionResult result = null;

                    try
                    {
                        Utilities.Utilities.LogEntityAttemptedNetworkOperation(typeof(Archive));
                        // Ids are joined with commas, and a file with no Id contributes 0; for Ids
                        // 12 and 34 the form body becomes file_ids=12,34.
                        string filesToArchiveString = string.Join(",", filesToArchive.Select(i => i.Id.GetValueOrDefault().ToString()));
                        // Folders and dotless names are kept whole; other files lose only their
                        // last extension. Files movie.mkv and a.b.txt plus folder Shows give
                        // movie, a.b, Shows, stored as movie, a.b, Shows.zip. An empty file list
                        // gives just .zip.
                        string zipName = string.Join(", ", filesToArchive.Select(i => (i.TypeOfFile == FileType.Folder || !i.FileName.Contains(".")) ?
                                i.FileName : $"{i.FileName.Substring(0, i.FileName.LastIndexOf("."))}"));
                        string parameters = "file_ids=" + filesToArchiveString;

                        string url = "https://api.put.io/v2/zips/create?oauth_token=" + Utilities.Utilities.GetUserToken();
                        result =
                            Utilities.Utilities.DoPost(url, parameters, PostType.FormUrlEncoded, true, false);
                        JObject jsonObject = result.ActionStatus ? JObject.Parse(result.DataRead) : null;
                        bool t = result.ActionStatus && jsonObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                        if (t)
                        {
                            // Only zip_id is read from the reply; status and url stay null until
                            // GetZipDetails fills them, and Downloaded stays false from the
                            // constructor.
                            Zip zip = new Zip(jsonObject.GetValue("zip_id").Value<long>())
                            {
                                ZipName = $"{zipName}.zip",
                                ShouldDownload = markDownloadable
                            };
                            Utilities.Caches.ZipCache.GetInstance().Record(zip);
                            Utilities.Utilities.LogEntitySuccessfulNetworkOperation(typeof(Archive));
                            // rId is the boxed requestId passed as state, so the cast yields the
                            // same id that was stored in the container.
                            OnZipCreated?.Invoke(zip, filesToArchive, RemoteActionStatus.Success, (long) rId);
                        }
                        else
                        {
                            Utilities.Utilities.LogEntityFailedNetworkOperation(typeof(Archive));
                            // On a non-ok reply, listeners get a null zip along with the original
                            // file list.
                            OnZipCreated?.Invoke(null, filesToArchive,
                                Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), (long) rId);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A reply that is not JSON or has no zip_id, or a file without a name, is
                        // reported as a failure with a null zip.
                        Utilities.Utilities.LogEntityFailedNetworkOperation(typeof(Archive), ex);
                        OnZipCreated?.Invoke(null, filesToArchive,
                            Utilities.Utilities.GetActionStatus(result?.ConnectionObject, false), (long) rId);
                    }
                }, requestId);
        }
    }
}
