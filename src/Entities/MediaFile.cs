/*
 * Extends File for playable media and adds a lookup of the following file of the same media type
 * from the put.io next-file endpoint. The two asynchronous lookups run on the thread pool and
 * report through static events. Each event carries a request id that is first handed to the
 * caller's IRequestIdContainer, so listeners can tell their answer apart. The synchronous variant
 * also resolves the full next file, either from FileCache or by fetching its details. The NextFile
 * and PreviousFile links it sets survive later refreshes through Update.
 */
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

using SQLite;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    public class MediaFile : File
    {
        #region Delegates

        public delegate void NextFileDetailsReceivedEventHandler(MediaFile sender, NextFileDetails nextFileDetailsDetails, RemoteActionStatus actionStauts, long requestId);

        public delegate void NextFileWithCompleteDetailsReceivedEventHandler(MediaFile sender, MediaFile nextFile, RemoteActionStatus actionStatus, long requestId);
        #endregion

        #region Local Variables

        /// <summary>
        /// Sent as the file_type query parameter, so the endpoint picks the next file of this kind.
        /// </summary>
        readonly string _mediaType;
        #endregion

        #region Public Properties

        /// <summary>
        /// Ignore keeps these links out of the SQLite table. PreviousFile is set on the next file
        /// when this file resolves its NextFile.
        /// </summary>
        [Ignore, ItemInformationDialogVisibleField(DisplayName = "Previous File")]
        public MediaFile PreviousFile { get; set; }

        [Ignore, ItemInformationDialogVisibleField(DisplayName = "Next File")]
        public NextFileDetails NextFile { get; private set; }
        #endregion

        #region Events

        public static event NextFileDetailsReceivedEventHandler OnNextFileDetailsReceived;

        public static event NextFileWithCompleteDetailsReceivedEventHandler OnNextFileWithCompleteDetailsReceived;
        #endregion

        #region Constructor

        public MediaFile(string mediaType)
        {
            _mediaType = mediaType;
        }

        public MediaFile(long id, string mediaType) : base(id)
        {
            _mediaType = mediaType;
        }

        public MediaFile(JObject jsonObject, string mediaType) : base(jsonObject)
        {
            _mediaType = mediaType;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The links are captured first and put back after base.Update, so refreshing the file's
        /// details keeps the navigation links.
        /// </summary>
        public override bool Update(File fileDetails)
        {
            MediaFile previousFile = PreviousFile;
            NextFileDetails nextFile = NextFile;

            bool result = base.Update(fileDetails);

            PreviousFile = previousFile;
            NextFile = nextFile;
            return result;
        }

        public void GetNextMediaFile(IRequestIdContainer requestIdContainer)
        {
            // Without a container the caller could not match the event, so nothing is requested
            // and no event is raised.
            if (requestIdContainer == null)
            {
                return;
            }
            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            // A cached NextFile answers at once, on the calling thread, before this method
            // returns.
            if (NextFile != null)
            {
                OnNextFileDetailsReceived?.Invoke(this, NextFile, RemoteActionStatus.Success, requestId);
                return;
            }

            // requestId travels as the work item's state object and comes back as rId, which is
            // why rId is cast to long.
            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var url = string.Format("https://api.put.io/v2/files/{0}/next-file?file_type={1}&oauth_token=",
                                                    Id, _mediaType) + Utilities.Utilities.GetUserToken();
                    var result = Utilities.Utilities.DoGet(url);
                    if (result.ConnectionObject.ResponseCode == Java.Net.HttpStatus.Ok && result.ActionStatus)
                    {
                        var jsonData = JObject.Parse(result.DataRead);
                        var string_result = (string)jsonData.GetValue("status");
                        // The status is trimmed and compared in lower case, so " OK" counts as ok.
                        // A missing status throws and ends in the Failed branch.
                        var opStatus = string_result.Trim().ToLower() == "ok";
                        if (opStatus && jsonData.TryGetValue("next_file", out JToken nextFileToken))
                        {
                            NextFile = new NextFileDetails();
                            NextFile.Deserialize(nextFileToken.Value<JObject>());

                            // A null id is looked up as long.MaxValue. When the cache holds the
                            // next file, that file gets this one as its PreviousFile.
                            var mediaFile = FileCache.GetInstance().Find(NextFile.Id ?? long.MaxValue) as MediaFile;
                            if(mediaFile != null)
                            {
                                mediaFile.PreviousFile = this;
                            }
                            OnNextFileDetailsReceived?.Invoke(this, NextFile, RemoteActionStatus.Success, (long)rId);
                            return;
                        }
                    }
                    // Any response that is not ok clears NextFile, so the next call asks the
                    // server again. The event then carries no details and a status derived from
                    // the connection.
                    NextFile = null;
                    OnNextFileDetailsReceived?.Invoke(this, null, Utilities.Utilities.GetActionStatus(result.ConnectionObject), (long)rId);
                }
                catch (System.Exception)
                {
                    NextFile = null;
                    OnNextFileDetailsReceived?.Invoke(this, null, RemoteActionStatus.Failed, (long)rId);
                }
            }, requestId);
        }

        public void GetNextMediaFileWithCompleteDetails(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null)
            {
                return;
            }
            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            // This shortcut needs both a cached NextFile and its complete file in FileCache;
            // otherwise the work goes to the synchronous method on the thread pool.
            if(NextFile != null)
            {
                var file = FileCache.GetInstance().Find(NextFile.Id??long.MaxValue) as MediaFile;
                if(file != null)
                {
                    OnNextFileWithCompleteDetailsReceived?.Invoke(this, file, RemoteActionStatus.Success, requestId);
                    return;
                }
            }

            ThreadPool.QueueUserWorkItem((rId) =>
            {
                var actionResult = GetNextMediaFileWithCompleteDetailsSync();
                // The event's file is read back from FileCache by the NextFile id, which is null
                // after a failure. It is paired with the status the synchronous call returned.
                var file = FileCache.GetInstance().Find(NextFile?.Id ?? long.MaxValue) as MediaFile;
                OnNextFileWithCompleteDetailsReceived?.Invoke(this, file, actionResult.ActionStatus, (long)rId);
            }, requestId);
        }

        /// <summary>
        /// Blocks the calling thread on the HTTP request and, when the next file is not cached, on
        /// fetching its details as well.
        /// </summary>
        public virtual RemoteActionResult GetNextMediaFileWithCompleteDetailsSync()
        {
            try
            {
                var url = string.Format("https://api.put.io/v2/files/{0}/next-file?file_type={1}&oauth_token=",
                                                Id, _mediaType) + Utilities.Utilities.GetUserToken();
                var result = Utilities.Utilities.DoGet(url);
                if (result.ConnectionObject.ResponseCode == Java.Net.HttpStatus.Ok && result.ActionStatus)
                {
                    var jsonData = JObject.Parse(result.DataRead);
                    var string_result = (string)jsonData.GetValue("status");
                    var opStatus = string_result.Trim().ToLower() == "ok";
                    if (opStatus && jsonData.TryGetValue("next_file", out JToken nextFileToken))
                    {
                        NextFile = new NextFileDetails();
                        NextFile.Deserialize(nextFileToken.Value<JObject>());

                        var nextFileId = NextFile.Id ?? long.MaxValue;
                        var file = FileCache.GetInstance().Find(nextFileId) as MediaFile
                                    ?? File.GetFileDetailsSync(nextFileId).Result as MediaFile;
                        if(file!=null)
                        {
                            file.PreviousFile = this;
                        }
                        return new RemoteActionResult(file, RemoteActionStatus.Success);
                    }
                }
                NextFile = null;
                return new RemoteActionResult(null, Utilities.Utilities.GetActionStatus(result.ConnectionObject));

            }
            catch(System.Exception)
            {
                NextFile = null;
                return new RemoteActionResult(null, RemoteActionStatus.Failed);
            }
        }
        /// <summary>
        /// Returns null here; subclasses that can stream override it.
        /// </summary>
        public virtual string GetStreamLink()
        {
            return null;
        }
        #endregion
    }
}
