/*
 * Models one remote transfer record and holds the static operations that read or change transfers
 * on the remote API. Attributes map each public property to a JSON key, and Id doubles as the
 * SQLite primary key. Each request method takes a new request id, stores it in the caller's
 * IRequestIdContainer, runs the HTTP call on a thread-pool worker, and reports the outcome through
 * a static event that carries the same id. Successful list, remove and clear calls also update the
 * shared TransferCache. GetDetails instead merges fresh fields into the existing instance through
 * Update, which raises OnTransferUpdatedEventHandler only when some property actually changed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using System;

using System.Linq;
using System.Reflection;
using System.Threading;


namespace Put.Io.Client.Android.Code.Classes.Entities
{
    /// <summary>
    /// Represents on transfer item.
    /// </summary>
    public class Transfer : JsonSerializable
    {
        /// <summary>
        /// Unknown is what TransferStatusEnumConverter returns for any status string it does not
        /// recognize.
        /// </summary>
        public enum TransferStatus { InQueue, Downloading, Completed, Error, Seeding, Unknown }
        /// <summary>
        /// Unknown is what TransferTypeEnumConverter returns for any type string other than TORRENT
        /// or URL.
        /// </summary>
        public enum TransferType { Torrent, Url, Unknown }
        /// <summary>
        /// Each sort key comes as an ascending/descending pair, with Unknown as the fallback.
        /// </summary>
        public enum TransferSortType
        {
            DateAddedAscending,
            DateAddedDescending,
            NameAscending,
            NameDescending,
            DownloadedAscending,
            DownloadedDescending,
            UploadedAscending,
            UploadedDescending,
            StatusAscending,
            StatusDescending,
            EtaAscending,
            EtaDescending,
            Unknown
        }

        #region Events
        public delegate void TransferUpdatedEventHandler(Transfer transfer);
        /// <summary>
        /// Each result delegate carries a RemoteActionStatus and the request id that was handed to
        /// the caller's container, so a result can be matched to the request that produced it.
        /// </summary>
        public delegate void TransferDetailsReceivedEventHandler(Transfer transfer, RemoteActionStatus actionStatus, long requestId);
        /// <summary>
        /// The array is null whenever the status is not Success.
        /// </summary>
        public delegate void AllTransferDetailsReceivedEventHandler(Transfer[] transfer, RemoteActionStatus actionStatus, long requestId);
        /// <summary>
        /// The transfer is null on any failure, and the directory given to Add is always passed
        /// back unchanged.
        /// </summary>
        public delegate void TransferAddedEventHandler(Transfer transfer, Directory parentDirectory, RemoteActionStatus actionStatus, long requestId);
        /// <summary>
        /// The transfers argument is the same array that was passed to Remove, whether the call
        /// succeeded or not.
        /// </summary>
        public delegate void TransfersRemovedEventHandler(Transfer[] transfers, RemoteActionStatus actionStatus, long requestId);
        public delegate void TransferRetriedEventHandler(Transfer transfer, RemoteActionStatus actionStatus, long requestId);
        public delegate void TransfersClearedEventHandler(RemoteActionStatus actionStatus, long requestId);

        /// <summary>
        /// These events are static, so one subscriber hears results for every transfer instance and
        /// every caller; only the request id tells concurrent requests apart.
        /// </summary>
        public static event TransferUpdatedEventHandler OnTransferUpdatedEventHandler;
        public static event TransferDetailsReceivedEventHandler OnTransferDetailsReceivedEventHandler;
        public static event AllTransferDetailsReceivedEventHandler OnAllTransferDetailsReceivedEventHandler;
        public static event TransferAddedEventHandler OnTransferAddedEventHandler;
        public static event TransfersRemovedEventHandler OnTransfersRemovedEventHandler;
        public static event TransferRetriedEventHandler OnTransferRetriedEventHandler;
        public static event TransfersClearedEventHandler OnAllTransfersCleared;
        #endregion

        /// <summary>
        /// This is a field, not a property, so the property loop in Update never copies it and a
        /// refresh keeps the selection state.
        /// </summary>
        public bool IsSelected;
        /// <summary>
        /// This is process-wide and set only after a successful list download. Together with a
        /// non-empty cache, it lets GetAllDetails answer without a network call.
        /// </summary>
        private static bool WasEverLoaded;

        /// <summary>
        /// Properties are nullable so that a value absent from a response can be held as null
        /// rather than as a default.
        /// </summary>
        [JsonSerializableField(JsonFieldName = "availability")]
        public int? Availability { get; set; }

        /// <summary>
        /// Only properties carrying ItemInformationDialogVisibleField get a display label;
        /// ClientIp, for example, has none.
        /// </summary>
        [JsonSerializableField(JsonFieldName = "callback_url")]
        [ItemInformationDialogVisibleField(DisplayName = "Callback URL")]
        public string CallbackUrl { get; set; }

        [JsonSerializableField(JsonFieldName = "client_ip")]
        public string ClientIp { get; set; }

        [JsonSerializableField(JsonFieldName = "created_at")]
        [ItemInformationDialogVisibleField(DisplayName = "Created @")]
        public DateTime? CreateDateTime { get; set; }

        [JsonSerializableField(JsonFieldName = "created_torrent")]
        public bool? HasCreatedTorrent { get; set; }

        [JsonSerializableField(JsonFieldName = "current_ratio")]
        [ItemInformationDialogVisibleField(DisplayName = "Current S/L Ratio")]
        public double? CurrentRatio { get; set; }

        [JsonSerializableField(JsonFieldName = "down_speed")]
        public int? DownloadSpeed { get; set; }

        [JsonSerializableField(JsonFieldName = "download_id")]
        public long? DownloadId { get; set; }

        [JsonSerializableField(JsonFieldName = "downloaded")]
        [ItemInformationDialogVisibleField(DisplayName = "Downloaded Size")]
        public long? DownloadedSize { get; set; }

        [JsonSerializableField(JsonFieldName = "error_message")]
        public string Errormessage { get; set; }

        [JsonSerializableField(JsonFieldName = "estimated_time")]
        public int? EstimatedTime { get; set; }

        [JsonSerializableField(JsonFieldName = "extract")]
        [ItemInformationDialogVisibleField(DisplayName = "Is Extracted")]
        public bool? IsExtracted { get; set; }

        [JsonSerializableField(JsonFieldName = "file_id")]
        public long? FileId { get; set; }

        [JsonSerializableField(JsonFieldName = "finished_at")]
        [ItemInformationDialogVisibleField(DisplayName = "Downloaded @")]
        public DateTime? FinishedAt { get; set; }


        /// <summary>
        /// GetDetails and Retry put Id into their request. In Remove, a null Id is sent as 0
        /// through GetValueOrDefault.
        /// </summary>
        [JsonSerializableField(JsonFieldName = "id")]
        [SQLite.PrimaryKey]
        public long? Id { get; set; }

        [JsonSerializableField(JsonFieldName = "is_private")]
        [ItemInformationDialogVisibleField(DisplayName = "Is Private")]
        public bool? IsPrivate { get; set; }

        [JsonSerializableField(JsonFieldName = "links")]
        public string[] Links { get; set; }

        [JsonSerializableField(JsonFieldName = "name")]
        [ItemInformationDialogVisibleField(DisplayName = "Name")]
        public string Name { get; set; }

        [JsonSerializableField(JsonFieldName = "peers_connected")]
        [ItemInformationDialogVisibleField(DisplayName = "No. of Peers ")]
        public int? PeersConnected { get; set; }


        [JsonSerializableField(JsonFieldName = "peers_getting_from_us")]
        [ItemInformationDialogVisibleField(DisplayName = "No. of Leechers")]
        public int? PeersLeechingFromUs { get; set; }

        [JsonSerializableField(JsonFieldName = "peers_sending_to_us")]
        [ItemInformationDialogVisibleField(DisplayName = "No. of Seeders")]
        public int? PeersSeedingToUs { get; set; }

        [JsonSerializableField(JsonFieldName = "percent_done")]
        public int? ProgressPercentage { get; set; }

        [JsonSerializableField(JsonFieldName = "save_parent_id")]
        public int? SaveDirectoryId { get; set; }

        [JsonSerializableField(JsonFieldName = "seconds_seeding")]
        [ItemInformationDialogVisibleField(DisplayName = "Time in Seeding")]
        public int? SecondsInSeeding { get; set; }

        [JsonSerializableField(JsonFieldName = "simulated")]
        public bool? IsSiumalated { get; set; }

        [JsonSerializableField(JsonFieldName = "size")]
        [ItemInformationDialogVisibleField(DisplayName = "File Size")]
        public long? FileSize { get; set; }

        [JsonSerializableField(JsonFieldName = "source")]
        [ItemInformationDialogVisibleField(DisplayName = "Source")]
        public string Source { get; set; }

        /// <summary>
        /// The JSON status string is converted by TransferStatusEnumConverter, so "SEEDING" becomes
        /// TransferStatus.Seeding. HasTransferCompleted reads this value.
        /// </summary>
        [JsonSerializableField(JsonFieldName = "status", EnumConverter = typeof(TransferStatusEnumConverter))]
        public TransferStatus? Status { get; set; }

        [JsonSerializableField(JsonFieldName = "status_message")]
        public string StatusMessage { get; set; }

        [JsonSerializableField(JsonFieldName = "subscription_id")]
        public long? SubscriptionId { get; set; }

        [JsonSerializableField(JsonFieldName = "torrent_link")]
        public string TorrentLink { get; set; }

        [JsonSerializableField(JsonFieldName = "tracker_message")]
        public string TrackerMessage { get; set; }

        /// <summary>
        /// The JSON type string is converted by TransferTypeEnumConverter.
        /// </summary>
        [JsonSerializableField(JsonFieldName = "type", EnumConverter = typeof(TransferTypeEnumConverter))]
        public TransferType? SourceTransferType { get; set; }

        [JsonSerializableField(JsonFieldName = "uploaded")]
        [ItemInformationDialogVisibleField(DisplayName = "Uploaded Size")]
        public long? UploadedSize { get; set; }

        [JsonSerializableField(JsonFieldName = "up_speed")]
        public int? UploadedSpeed { get; set; }

        /// <summary>
        /// Update(JObject) uses this constructor to build the scratch instance it deserializes
        /// into.
        /// </summary>
        public Transfer() {}
        /// <summary>
        /// A new instance starts with every property null, so any non-null value in the JSON counts
        /// as a change. OnTransferUpdatedEventHandler therefore fires while this constructor is
        /// still running.
        /// </summary>
        public Transfer(JObject jsonObj) { Update(jsonObj); }

        
        /// <summary>
        /// Deserializes into a throwaway Transfer and then delegates to the property-wise merge, so
        /// the change detection and the event stay in one place. Null JSON returns false and leaves
        /// every field untouched.
        /// </summary>
        private bool Update(JObject jsonObj)
        {
            if (jsonObj == null)
                return false;

            Transfer resumingTransfer = new Transfer();
            resumingTransfer.Deserialize(jsonObj);
            return Update(resumingTransfer);
        }

        /// <summary>
        /// Copies every public, readable and writable instance property whose value differs from
        /// transferDetails, including nulls, so a value missing from the new data clears the old
        /// one. transferDetails must not be null, because GetValue on a null target throws. For
        /// example, Status Downloading replaced by Completed sets the property, raises the event
        /// and returns true; identical values return false and raise nothing.
        /// </summary>
        public bool Update(Transfer transferDetails)
        {
            var shouldRaiseEvent = false;
            foreach (var currentTransferProperty in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(i => i.CanWrite && i.CanRead ))
            {
                var value = currentTransferProperty.GetValue(this);
                var newValue = currentTransferProperty.GetValue(transferDetails);
                // This is the static object.Equals: two nulls are equal, and boxed nullable
                // numbers compare by value. Arrays such as Links compare by reference, so a new
                // array counts as a change even when its contents match.
                if (Equals(value, newValue))
                    continue;

                shouldRaiseEvent = true;
                currentTransferProperty.SetValue(this, newValue);
            }

            // Only one event is raised per call, however many properties changed.
            if (shouldRaiseEvent)
                OnTransferUpdatedEventHandler?.Invoke(this);

            return shouldRaiseEvent;
        }

        /// <summary>
        /// Refreshes this instance from the server. A null container makes the call a no-op: no
        /// request id is issued, no request is made and no event is raised.
        /// </summary>
        public void GetDetails(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
                return;

            // The id reaches the container before the work is queued, so the caller already holds
            // it when any result event arrives.
            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);
            // The request id travels as the work-item state and is read back inside the worker as
            // rId, cast to long.
            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var completeUri = $@"https://api.put.io/v2/transfers/{Id}?oauth_token=" +
                                      Utilities.Utilities.GetUserToken();
                    var httpActionResult = Utilities.Utilities.DoGet(completeUri);
                    // ActionStatus false means the HTTP call itself failed; the reported status is
                    // derived from the connection object.
                    if (!httpActionResult.ActionStatus)
                    {
                        OnTransferDetailsReceivedEventHandler?.Invoke(this,
                            Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                        return;
                    }

                    var obj = JObject.Parse(httpActionResult.DataRead);
                    // showFailed is true when the response status equals "ok" after trimming and
                    // lower-casing, and it selects Success in the event below.
                    var showFailed = obj.Value<string>("status").Trim().ToLower() == "ok";
                    if (showFailed)
                    {
                        // The merge can raise OnTransferUpdatedEventHandler before
                        // OnTransferDetailsReceivedEventHandler fires.
                        this.Update(obj.Value<JObject>("transfer"));
                    }
                    else
                    {
                        // status_code is read only when the key is present. A 404 evicts this
                        // transfer from TransferCache, and long.MaxValue stands in for a null Id
                        // as the cache key.
                        int? statusCode = obj["status_code"] == null ? default(int?) : obj.Value<int>("status_code");
                        if (statusCode != null && statusCode == (int)Java.Net.HttpStatus.NotFound)
                            TransferCache.GetInstance().Remove(Id ?? long.MaxValue);
                    }

                    // The details event fires on both branches, with Success only when the status
                    // was "ok".
                    OnTransferDetailsReceivedEventHandler?.Invoke(this,
                        showFailed ? RemoteActionStatus.Success : Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                }
                catch (Exception)
                {
                    // Any exception, such as unparseable JSON or a missing "status" key making
                    // Trim throw, is reported as Failed with the same request id.
                    OnTransferDetailsReceivedEventHandler?.Invoke(this, RemoteActionStatus.Failed, (long) rId);
                }

            }, requestId);
        }

        /// <summary>
        /// Loads the full transfer list. On the cached path the event fires synchronously on the
        /// caller's thread before this method returns; otherwise it fires later on a worker.
        /// </summary>
        public static void GetAllDetails(IRequestIdContainer requestIdContainer, bool forceReload = false)
        {
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);
            // All three conditions must hold. After RemoveAll empties the cache, for instance, the
            // next call goes to the network even though WasEverLoaded is still true.
            if (WasEverLoaded && TransferCache.GetInstance().Any() && !forceReload)
            {
                OnAllTransferDetailsReceivedEventHandler?.Invoke(TransferCache.GetInstance().GetAllTransfers(), RemoteActionStatus.Success, requestId);
                return;
            }

            

            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    
                    var completeUri = $@"https://api.put.io/v2/transfers/list?oauth_token=" + Utilities.Utilities.GetUserToken();
                    var httpActionResult = Utilities.Utilities.DoGet(completeUri);
                    if (!httpActionResult.ActionStatus)
                    {
                        OnAllTransferDetailsReceivedEventHandler?.Invoke(null, Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                        return;
                    }

                    var obj = JObject.Parse(httpActionResult.DataRead);
                    var isSuccess = obj.Value<string>("status").Trim().ToLower() == "ok";
                    if (isSuccess)
                    {
                        // Each element is built by RemoteEntityFactory. ToArray runs the lazy
                        // Select once, so the cache and the event receive the same instances.
                        var transfers = (obj["transfers"] as JArray).Select(i => RemoteEntityFactory.ParseTransferEntity(i as JObject));
                        var transfersArray = transfers.ToArray();

                        // The cache is filled before the event, so handlers that read
                        // TransferCache already see the new list.
                        TransferCache.GetInstance().Set(transfersArray);
                        OnAllTransferDetailsReceivedEventHandler?.Invoke(transfersArray, RemoteActionStatus.Success, (long)rId);
                        // The flag is set last, so a handler that throws sends control to the
                        // catch, which reports Failed and leaves the flag false.
                        WasEverLoaded = true;
                    }
                    else
                    {
                        OnAllTransferDetailsReceivedEventHandler?.Invoke(null, Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                    }
                }
                catch (Exception)
                {
                    OnAllTransferDetailsReceivedEventHandler?.Invoke(null, RemoteActionStatus.Failed, (long) rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Submits a URL to be transferred into the given directory. TransferCache is not touched
        /// here, and the new transfer reaches listeners only through OnTransferAddedEventHandler.
        /// </summary>
        public static void Add(IRequestIdContainer requestIdContainer, string magnetUrl, Directory directory)
        {
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);
            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    // directory must not be null, otherwise the catch reports Failed.
                    var postStr = $"url={Uri.EscapeDataString(magnetUrl)}&save_parent_id={directory.Id}";
                    var completeUri = $@"https://api.put.io/v2/transfers/add?oauth_token=" + Utilities.Utilities.GetUserToken();
                    var httpActionResult = Utilities.Utilities.DoPost(completeUri, postStr, PostType.FormUrlEncoded, false, false);
                    if (!httpActionResult.ActionStatus)
                    {
                        OnTransferAddedEventHandler?.Invoke(null, directory, Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                        return;
                    }

                    var rootObj = JObject.Parse(httpActionResult.DataRead);
                    // A response without "status" makes GetValue return null; the following call
                    // then throws, and the catch reports Failed.
                    var add = rootObj.GetValue("status").Value<string>().Trim().ToLower() == "ok";
                    if (add)
                    { 
                        // The nested "transfer" object becomes a new entity; no existing instance
                        // is updated.
                        var transfer = RemoteEntityFactory.ParseTransferEntity(rootObj.GetValue("transfer").Value<JObject>());

                        OnTransferAddedEventHandler?.Invoke(transfer, directory, RemoteActionStatus.Success, (long)rId);
                    }
                    else
                    {
                        OnTransferAddedEventHandler?.Invoke(null, directory,Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject),
                            (long) rId);
                    }
                }
                catch (Exception)
                {
                    OnTransferAddedEventHandler?.Invoke(null, directory, RemoteActionStatus.Failed, (long) rId);
                }

            }, requestId);
        }

        /// <summary>
        /// Cancels several transfers in one request by sending their ids comma-joined; Ids 12, null
        /// and 40 become "12,0,40". A null transfers array or parentDirectory throws inside the
        /// worker and is reported as Failed.
        /// </summary>
        public static void Remove(IRequestIdContainer requestIdContainer, Transfer[] transfers, Directory parentDirectory)
        {
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);
            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var idsStr = string.Join(",", transfers.Select(i => i.Id.GetValueOrDefault().ToString()));
                    var postStr = $"transfer_ids={idsStr}&save_parent_id={parentDirectory.Id}";
                    var completeUri = $@"https://api.put.io/v2/transfers/cancel?oauth_token=" + Utilities.Utilities.GetUserToken();
                    var httpActionResult = Utilities.Utilities.DoPost(completeUri, postStr, PostType.FormUrlEncoded);
                    if (!httpActionResult.ActionStatus)
                    {
                        OnTransfersRemovedEventHandler?.Invoke(transfers, Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                        return;
                    }

                    var rootObj = JObject.Parse(httpActionResult.DataRead);
                    var removed = rootObj.GetValue("status").Value<string>().Trim().ToLower() == "ok";
                    if (removed)
                    {
                        // The local cache drops these transfers only after the server answers
                        // "ok".
                        TransferCache.GetInstance().Remove(transfers);
                        OnTransfersRemovedEventHandler?.Invoke(transfers, RemoteActionStatus.Success, (long) rId);
                    }
                    else
                    {
                        OnTransfersRemovedEventHandler?.Invoke(transfers,
                            Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject),
                            (long) rId);
                    }
                }
                catch (Exception)
                {
                    OnTransfersRemovedEventHandler?.Invoke(transfers, RemoteActionStatus.Failed, (long) rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Sends an empty POST to the clean endpoint. On "ok", the entire local TransferCache is
        /// emptied.
        /// </summary>
        public static void RemoveAll(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);
            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var completeUri = $@"https://api.put.io/v2/transfers/clean?oauth_token=" + Utilities.Utilities.GetUserToken();
                    var httpActionResult = Utilities.Utilities.DoPost(completeUri, null, PostType.FormUrlEncoded);
                    if (!httpActionResult.ActionStatus)
                    {
                        OnAllTransfersCleared?.Invoke(Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                        return;
                    }

                    var rootObj = JObject.Parse(httpActionResult.DataRead);
                    var wasDelete = rootObj.GetValue("status").Value<string>().Trim().ToLower() == "ok";
                    if (wasDelete)
                    {
                        TransferCache.GetInstance().RemoveAll();
                        OnAllTransfersCleared?.Invoke(RemoteActionStatus.Success, (long) rId);
                    }
                    else
                    {
                        OnAllTransfersCleared?.Invoke(Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                    }
                }
                catch (Exception)
                {
                    OnAllTransfersCleared?.Invoke(RemoteActionStatus.Failed, (long) rId);
                }

            }, requestId);
        }

        /// <summary>
        /// Asks the server to retry this transfer by Id. This instance's fields are not changed, so
        /// the new status is only seen after a later GetDetails.
        /// </summary>
        public void Retry(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
                return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);
            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var postStr = $"transfer_ids={Id}";
                    var completeUri = $@"https://api.put.io/v2/transfers/retry?oauth_token=" +
                                      Utilities.Utilities.GetUserToken();
                    var httpActionResult = Utilities.Utilities.DoPost(completeUri, postStr, PostType.FormUrlEncoded);
                    if (!httpActionResult.ActionStatus)
                    {
                        OnTransferRetriedEventHandler?.Invoke(this,
                            Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                        return;
                    }

                    var rootObj = JObject.Parse(httpActionResult.DataRead);
                    var retried = rootObj.GetValue("status").Value<string>().Trim().ToLower() == "ok";
                    if (retried)
                    {
                        OnTransferRetriedEventHandler?.Invoke(this, RemoteActionStatus.Success, (long) rId);
                    }
                    else
                    {
                        OnTransferRetriedEventHandler?.Invoke(this,
                            Utilities.Utilities.GetActionStatus(httpActionResult.ConnectionObject), (long)rId);
                    }
                }
                catch (Exception)
                {
                    OnTransferRetriedEventHandler?.Invoke(this, RemoteActionStatus.Failed, (long) rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Seeding counts as completed alongside Completed. A null or any other Status returns
        /// false.
        /// </summary>
        public bool HasTransferCompleted()
        {
            return Status == TransferStatus.Completed || Status == TransferStatus.Seeding;
        }
    }
}
