/*
 * RecentlyPlayedMedia stores the ids and play time of a played video, so Restore can reconnect the
 * entry to the cached Video and MediaDetails objects. TransferCount reads the count and frontend
 * version from the put.io transfers/count endpoint on the thread pool. It hands the result to a
 * static event, tagged with a request id that the caller received beforehand through its
 * IRequestIdContainer.
 */
using Android.Runtime;

using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    [Register("putio.client.android.code.classes.entities.RecentlyPlayedMedia")]
    public class RecentlyPlayedMedia : Java.Lang.Object
    {
        #region Public Properties

        /// <summary>
        /// Filled by Restore from the caches; the ids below are what identify the entry.
        /// </summary>
        public Video File;

        public MediaDetails MediaDetails;

        public long FileId { get; set; }

        public string MediaDetailId { get; set; }

        public long PlayedAt { get; set; }
        #endregion

        #region Internal Methods

        public bool Restore()
        {
            // Both fields are overwritten even when a lookup fails, and the result is true only if
            // both objects were found.
            File = FileCache.GetInstance().Find(FileId) as Video;
            MediaDetails = MediaDetailsCache.GetInstance().Find(MediaDetailId);
            return File != null && MediaDetails != null;
        }
        #endregion
    }

    [Register("putio.client.android.code.classes.entities.Transfer")]
    public class TransferCount : Helpers.JsonSerializable
    {
        #region Delegates

        public delegate void TransferCountDetailsReceiver(TransferCount transferCount, Utilities.RemoteActionStatus actionStatus, long requestId);
        #endregion

        #region Events

        public static event TransferCountDetailsReceiver OnTransferCountDetailsReceived;
        #endregion

        #region Public Properties

        [Helpers.JsonSerializableField(JsonFieldName = "count")]
        public int? Count { get; set; }

        [Helpers.JsonSerializableField(JsonFieldName = "frontend_version")]
        public int? FrontendVersion { get; set; }
        #endregion

        #region Constructor

        public TransferCount()
        {
        }

        public TransferCount(Newtonsoft.Json.Linq.JObject jsonObj)
        {
            Update(jsonObj);
        }
        #endregion

        #region Private Methods

        private bool Update(Newtonsoft.Json.Linq.JObject jsonObj)
        {
            if (jsonObj == null)
            {
                return false;
            }
            // The JObject constructor called with null runs Update(null), which returns false at
            // once. That yields an empty instance to deserialize into before copying.
            TransferCount newObj = new TransferCount(null);
            newObj.Deserialize(jsonObj);
            return Update(newObj);
        }
        #endregion

        #region Public Methods

        public bool Update(TransferCount transferDetails)
        {
            // Only Count is compared. With counts of 3 and 3 the call returns false, and a
            // differing FrontendVersion is not copied.
            if (Count != transferDetails.Count)
            {
                Count = transferDetails.Count;
                FrontendVersion = transferDetails.FrontendVersion;
                return true;
            }
            return false;
        }

        public static void GetDetails(Utilities.IRequestIdContainer requestIdContainer)
        {
            // With no container there is no request and no event.
            if (requestIdContainer == null)
            {
                return;
            }
            long requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            System.Threading.ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var url = "https://api.put.io/v2/transfers/count?oauth_token=" + Utilities.Utilities.GetUserToken();
                    var result = Utilities.Utilities.DoGet(url);
                    // A failed GET reports a null TransferCount and the status derived from the
                    // connection.
                    if (!result.ActionStatus)
                    {
                        OnTransferCountDetailsReceived?.Invoke(null, Utilities.Utilities.GetActionStatus(result.ConnectionObject), (long)rId);
                        return;
                    }
                    var jsonData = Newtonsoft.Json.Linq.JObject.Parse(result.DataRead);
                    bool opStatus = jsonData.Value<string>("status").Trim().ToLower() == "ok";
                    if (opStatus)
                    {
                        var transferListDetails = new TransferCount();
                        // The whole response object is deserialized, so count and frontend_version
                        // are read from its top level.
                        transferListDetails.Deserialize(jsonData);
                        OnTransferCountDetailsReceived?.Invoke(transferListDetails, Utilities.RemoteActionStatus.Success, (long)rId);
                        return;
                    }
                    OnTransferCountDetailsReceived?.Invoke(null, Utilities.Utilities.GetActionStatus(result.ConnectionObject), (long)rId);
                    return;
                }
                catch (System.Exception)
                {
                    // Parse errors, or a missing status field, end here with Failed.
                    OnTransferCountDetailsReceived?.Invoke(null, Utilities.RemoteActionStatus.Failed, (long)rId);
                    return;
                }
            }, requestId);
        }
        #endregion
    }
}
