/*
 * Models one put.io file or folder and runs its remote operations against the put.io v2 API.
 * Attributes map each property to a JSON field, a SQLite-net column and the item information
 * dialog. Rename, Remove, GetFileDetails, GetDownloadLink and both Share methods hand a new
 * request id to the caller's IRequestIdContainer, do the HTTP work on the thread pool, and report
 * through static events carrying that id; since every instance shares those events, handlers tell
 * requests apart by the id. Server data is merged in through Update, which copies changed
 * properties by reflection and raises OnFileDetailsUpdated. UpdateCurrentPosition stores its task
 * in a static field that GetFileDetails waits on before it connects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.Json;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using SQLite;
using HttpStatus = Java.Net.HttpStatus;
using HttpURLConnection = Java.Net.HttpURLConnection;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
  /// <summary>
  /// The Register attribute exposes the class to Java under the given name, as Xamarin.Android
  /// requires for managed types seen from Java.
  /// </summary>
  [Register ("putio.client.android.code.classes.entities.File")]
  public class File : JsonSerializable
  {
    /// <summary>
    /// Holds the bitmap that IconImage loads lazily; being private, it is outside the reflection
    /// copy in Update.
    /// </summary>
    [IgnoreAttribute]
    private Bitmap _iconImage
    {
      get;
      set;
    }

    /// <summary>
    /// Holds the last bitmap ScreenshotImage looked up.
    /// </summary>
    [IgnoreAttribute]
    private Bitmap _screenshotImage
    {
      get;
      set;
    }

    /// <summary>
    /// Primary key of the SQLite-net table, and the only value Equals compares.
    /// </summary>
    [JsonSerializableField (JsonFieldName = "id"),
     ItemInformationDialogVisibleField (DisplayName = "File Id"),
     PrimaryKey]
    public long? Id
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "name"),
     ItemInformationDialogVisibleField (DisplayName = "File Name")]
    public string FileName
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "content_type"),
     ItemInformationDialogVisibleField (DisplayName = "Content Type")]
    public string ContentType
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "crc32"),
     ItemInformationDialogVisibleField (DisplayName = "CRC 32")]
    public string Crc32
    {
      get;
      set;
    }

    /// <summary>
    /// Dates are parsed from and written back to JSON with the same pattern, so they round-trip
    /// unchanged.
    /// </summary>
    [JsonSerializableField (JsonFieldName = "created_at",
      ConvertInFormat = "yyyy-MM-ddTHH:mm:ss",
      ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss"),
     ItemInformationDialogVisibleField (DisplayName = "Created At")]
    public DateTime? CreatedAt
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "first_accessed_at",
      ConvertInFormat = "yyyy-MM-ddTHH:mm:ss",
      ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss"),
     ItemInformationDialogVisibleField (DisplayName = "First Accessed At")]
    public DateTime? FirstAccessedAt
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "updated_at",
      ConvertInFormat = "yyyy-MM-ddTHH:mm:ss",
      ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss"),
     ItemInformationDialogVisibleField (DisplayName = "Updated At")]
    public DateTime? UpdatedAt
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "icon")]
    public string IconLocation
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "is_mp4_available")]
    public bool? IsMp4Available
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "is_shared")]
    public bool? IsShared
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "opensubtitles_hash")]
    public string OpenSubtitlesHash
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "screenshot")]
    public string ScreenshotLocation
    {
      get;
      set;
    }

    /// <summary>
    /// A public field rather than a property, so neither Update's property copy nor SQLite-net
    /// touches it, and selection survives a details refresh.
    /// </summary>
    public bool IsSelected;

    [JsonSerializableField (JsonFieldName = "size"),
     ItemInformationDialogVisibleField (DisplayName = "File Size")]
    public long? FileSize
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "parent_id")]
    public long? ParentId
    {
      get;
      set;
    }

    /// <summary>
    /// Ignored by SQLite-net; the enum reaches the table through FileTypeAsInt instead.
    /// </summary>
    [JsonSerializableField (JsonFieldName = "file_type",
      EnumConverter = typeof (FileTypeEnumConverter)),
     Ignore ()]
    public FileType? TypeOfFile
    {
      get;
      set;
    }

    /// <summary>
    /// Ignored by SQLite-net; the enum is stored through FolderTypeAsInt instead.
    /// </summary>
    [JsonSerializableField (JsonFieldName = "folder_type",
      EnumConverter = typeof (FolderTypeEnumConverted)),
     Ignore ()]
    public FolderType? TypeOfFolder
    {
      get;
      set;
    }

    [JsonSerializableField (JsonFieldName = "start_from"),
     Ignore ()]
    public double? StartFrom
    {
      get;
      set;
    }

    /// <summary>
    /// Column form of TypeOfFile: the getter returns 8 when no type is set, and the setter casts
    /// any int back to FileType without range checks. Being public read/write, it is also compared
    /// and copied by Update.
    /// </summary>
    public int FileTypeAsInt
    {
      get
      {
        return TypeOfFile.HasValue ? (int)TypeOfFile.Value : 8;
      }

      set
      {
        TypeOfFile = (FileType)value;
      }
    }

    /// <summary>
    /// Column form of TypeOfFolder: the getter returns 2 when no type is set, and the setter casts
    /// the int back without checks.
    /// </summary>
    public int FolderTypeAsInt
    {
      get
      {
        return TypeOfFolder.HasValue ? (int)TypeOfFolder.Value : 2;
      }

      set
      {
        TypeOfFolder = (FolderType)value;
      }
    }

    /// <summary>
    /// Builds the direct download URL from Id and the user token without any network call. A folder
    /// throws InvalidOperationException; a null Id leaves an empty segment in the path.
    /// </summary>
    public string SimpleDownloadUrl
    {
      get
      {
        if (TypeOfFile == FileType.Folder)
        {
          throw new InvalidOperationException ();
        }

        return string.Format ("https://api.put.io/v2/files/{0}/download?oauth_token=",
                               Id) + Utilities.Utilities.GetUserToken ();
      }
    }

    /// <summary>
    /// Not stored; Update recomputes it from FileSize whenever any property changes.
    /// </summary>
    [Ignore]
    public string HumanReadableFileSize
    {
      get;
      set;
    }

    public static event FileDownloadLinkReceivedEventHandler OnFileDownloadLinkReceived;
    public static event FileDetailsReceivedEventHandler OnFileDetailsReceived;
    public static event FileDeletedEventHandler OnFileDeleted;
    public static event FileRenamedEventHandler OnFileRenamed;
    public static event FileDetailsUpdatedEventHandler OnFileDetailsUpdated;
    public static event FileSharedPubliclyEventHandler OnFileSharedPublicly;
    public static event FileSharedEventHandler OnFileShared;

    // The last position post, which a details reload waits for so that its reply is not older.
    private static Task _positionUpdate = Task.CompletedTask;

    /// <summary>
    /// Values are set explicitly and do not follow declaration order: date 0/1, name 2/3, size 4/5,
    /// type 6/7, unknown 8.
    /// </summary>
    public enum FileSortType
    {
      TypeAscending = 6,
      TypeDescending = 7,

      DateAscending = 0,
      DateDescending = 1,

      NameAscending = 2,
      NameDescending = 3,

      SizeAscending = 4,
      SizeDescending = 5,

      Unknown = 8
    }

    /// <summary>
    /// Returns null without a location; otherwise asks ImageCache once and keeps a non-null result,
    /// so a miss is retried on the next read.
    /// </summary>
    public Bitmap IconImage
    {
      get
      {
        if (IconLocation == null) return null;

        if (_iconImage != null) return _iconImage;

        _iconImage = ImageCache.GetInstance ().Find (IconLocation);

        return _iconImage;
      }
    }

    /// <summary>
    /// Unlike IconImage, queries ImageCache on every read and overwrites the stored bitmap each
    /// time.
    /// </summary>
    public Bitmap ScreenshotImage
    {
      get
      {
        if (ScreenshotLocation == null) return null;

        _screenshotImage = ImageCache.GetInstance ().Find (ScreenshotLocation);

        return _screenshotImage;
      }
    }

    public File () : base ()
    {
    }

    /// <summary>
    /// Builds the entity by merging the JSON into an empty instance, then clears both bitmap
    /// fields.
    /// </summary>
    public File (JObject jsonObject) : base ()
    {
      Update (jsonObject);

      _iconImage = null;
      _screenshotImage = null;
    }

    public File (long id)
    {
      Id = id;
    }

    /// <summary>
    /// Deserializes into a fresh File and merges that, so the JSON path and the File path share one
    /// set of change rules.
    /// </summary>
    public virtual bool Update (JObject jsonObject)
    {
      var partialFile = new File ();
      partialFile.Deserialize (jsonObject);

      return Update (partialFile);
    }

    /// <summary>
    /// Walks every public instance property that has both getter and setter, so get-only ones such
    /// as IconImage and SimpleDownloadUrl are skipped. Whatever value the source holds, null
    /// included, replaces a differing current value. For example, FileSize 100 against 100 is equal
    /// and nothing changes, while FileName "a" against "b" is copied and marks a change. Returns
    /// true only if at least one property changed.
    /// </summary>
    public virtual bool Update (File fileDetails)
    {
      var hasStateChanged = false;

      foreach (var property in GetType ()
        .GetProperties (global::System.Reflection.BindingFlags.Instance
      | global::System.Reflection.BindingFlags.Public).Where (i => i.CanWrite && i.CanRead))
      {
        // Values are compared boxed through object.Equals, which handles nulls on either side.
        var oldValue = property.GetValue (this);
        var newValue = property.GetValue (fileDetails);

        if (!Equals (oldValue, newValue))
        {
          hasStateChanged = true;
          property.SetValue (this, newValue);
        }
      }

      // The size text and the update event follow only a real change, so an identical refresh
      // fires nothing.
      if (hasStateChanged)
      {
        HumanReadableFileSize = Utilities.Utilities.ToHumanReadableSize (FileSize.GetValueOrDefault (), true);
        if (OnFileDetailsUpdated != null) OnFileDetailsUpdated (this);
      }

      return hasStateChanged;
    }

    public void Rename (IRequestIdContainer requestIdContainer, string name)
    {
      // Without a container the caller could never match the event, so nothing is started.
      if (requestIdContainer == null) return;

      // The id goes to the container before the work is queued, so the caller already holds it
      // when the event arrives; the worker unboxes it as long, so it must stay a long.
      var hashCode = Utilities.Utilities.GetNextRequestId ();
      requestIdContainer.SetRequestId (hashCode);

      Utilities.Utilities.LogEntityUpdateOperation (GetType ());

      ThreadPool.QueueUserWorkItem (rId =>
      {
        Utilities.Utilities.LogEntityAttemptedNetworkOperation (GetType ());

        // The new name is URL-encoded for the form body; Id is written as is.
        var data = string.Format ("name={0}&file_id={1}", HttpUtility.UrlEncode (name), Id);
        var url = "https://api.put.io/v2/files/rename?oauth_token=" + Utilities.Utilities.GetUserToken ();

        var httpActionResult = Utilities.Utilities.DoPost (url,
          data,
          PostType.FormUrlEncoded,
          false,
          false);

        // A transport failure reports the status derived from the connection and leaves FileName
        // unchanged.
        if (!httpActionResult.ActionStatus)
        {
          Utilities.Utilities.LogEntityFailedNetworkOperation (GetType ());

          if (OnFileRenamed != null)
          {
            OnFileRenamed (this, Utilities.Utilities.GetActionStatus (httpActionResult.ConnectionObject), (long)rId);
          }

          return;
        }

        // A body that is not JSON or has no status field counts as a failed rename.
        var status = Utilities.Utilities.IsStatusOk (httpActionResult.DataRead);

        if (status)
        {
          // FileName is set directly rather than through Update, so OnFileDetailsUpdated does not
          // fire for a rename.
          FileName = name;
          Utilities.Utilities.LogEntitySuccessfulNetworkOperation (GetType ());

          if (OnFileRenamed != null)
          {
            OnFileRenamed (this, RemoteActionStatus.Success, (long)rId);
          }
        }
        else
        {
          Utilities.Utilities.LogEntityFailedNetworkOperation (GetType ());

          if (OnFileRenamed != null)
          {
            OnFileRenamed (this, Utilities.Utilities.GetActionStatus (httpActionResult.ConnectionObject), (long)rId);
          }
        }
      }, hashCode);
    }

    public void Remove (IRequestIdContainer requestIdContainer)
    {
      if (requestIdContainer == null) return;

      var hashCode = Utilities.Utilities.GetNextRequestId ();
      requestIdContainer.SetRequestId (hashCode);

      Utilities.Utilities.LogEntityUpdateOperation (GetType ());

      ThreadPool.QueueUserWorkItem (rId =>
      {
        Utilities.Utilities.LogEntityAttemptedNetworkOperation (GetType ());
        var requestId = (long)rId;

        // Sends a single id in file_ids; a null Id leaves the value empty.
        var data = string.Format ("file_ids={0}", Id);
        var url = "https://api.put.io/v2/files/delete?oauth_token=" + Utilities.Utilities.GetUserToken ();

        var result = Utilities.Utilities.DoPost (url,
          data,
          PostType.FormUrlEncoded,
          true,
          false);

        // Success needs both a completed POST and an ok status in the body.
        var actionStatus =
          result.ActionStatus &&
          Utilities.Utilities.IsStatusOk (result.DataRead);

        // The cache entry is dropped whatever the server replied; a missing Id removes key
        // long.MaxValue.
        FileCache.GetInstance ().Remove (Id.GetValueOrDefault (long.MaxValue));

        Utilities.Utilities.LogEntitySuccessfulNetworkOperation (GetType ());

        // The event carries Success or the status derived from the connection.
        if (OnFileDeleted != null)
        {
          OnFileDeleted (this,
            actionStatus
              ? RemoteActionStatus.Success
              : Utilities.Utilities.GetActionStatus (result.ConnectionObject),
            requestId);
        }
      }, hashCode);
    }

    public void GetFileDetails (IRequestIdContainer requestIdContainer)
    {
      if (requestIdContainer == null) return;

      var hashCode = Utilities.Utilities.GetNextRequestId ();
      requestIdContainer.SetRequestId (hashCode);

      Utilities.Utilities.LogEntityUpdateOperation (GetType ());

      ThreadPool.QueueUserWorkItem (rId =>
      {
        Utilities.Utilities.LogEntityAttemptedNetworkOperation (GetType ());
        // Unlike GetFileDetailsSync, this request also passes ParentId.
        var urlConnection =
          Utilities.Utilities.OpenUrlConnection (
            string.Format ("https://api.put.io/v2/files/{0}?parent_id={1}&oauth_token=", Id, ParentId) + Utilities.Utilities.GetUserToken (), "GET");

        var requestId = (long)rId;

        try
        {
          string content = null;
          // Blocks this worker until the last position post ends; if that post threw, Wait throws
          // an AggregateException and the catch below reports the failure.
          _positionUpdate.Wait ();
          urlConnection.Connect ();
          using (var streamReader = new System.IO.StreamReader (urlConnection.InputStream)) content = streamReader.ReadToEnd ();
          urlConnection.Disconnect ();

          var rootObject = JObject.Parse (content);
          // A missing status field makes Value throw, which lands in the catch.
          var status = rootObject.GetValue ("status").Value<string> ().Trim ().ToLower () == "ok";

          JToken token = null;

          // On success the reply is merged into this same instance, so existing references see the
          // new values before the cache records it.
          if (status && rootObject.TryGetValue ("file", out token))
          {
            Update (token.Value<JObject> ());

            FileCache.GetInstance ().Record (this);

            Utilities.Utilities.LogEntitySuccessfulNetworkOperation (GetType ());

            if (OnFileDetailsReceived != null)
            {
              OnFileDetailsReceived (this, RemoteActionStatus.Success, (long)rId);
            }
          }
          else
          {
            // A reply that is not ok is examined only for status_code; without it, or with a code
            // other than 404, no event is raised.
            int? statusCode;
            if (rootObject["status_code"] != null)
            {
              statusCode = rootObject.GetValue ("status_code").Value<int> ();
            }
            else
            {
              statusCode = null;
            }

            if (statusCode != null)
            {
              // A 404 means the file is gone: it leaves the cache and both the deleted and details
              // events fire, the former with the extra flag passed to GetActionStatus.
              if (statusCode == (int)HttpStatus.NotFound)
              {
                if (Id != null) FileCache.GetInstance ().Remove (Id.Value);

                Utilities.Utilities.LogEntityFailedNetworkOperation (GetType ());

                if (OnFileDeleted != null)
                {
                  OnFileDeleted (this, Utilities.Utilities.GetActionStatus (urlConnection, true), requestId);
                }

                if (OnFileDetailsReceived != null)
                {
                  OnFileDetailsReceived (this, Utilities.Utilities.GetActionStatus (urlConnection), requestId);
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Any network, parse or wait error raises both the deleted and the details events with
          // the status derived from the connection.
          Utilities.Utilities.LogEntityFailedNetworkOperation (GetType (), ex);

          if (OnFileDeleted != null)
          {
            OnFileDeleted (this, Utilities.Utilities.GetActionStatus (urlConnection), requestId);
          }

          if (OnFileDetailsReceived != null)
          {
            OnFileDetailsReceived (this, Utilities.Utilities.GetActionStatus (urlConnection), requestId);
          }
        }
      }, hashCode);

    }

    /// <summary>
    /// Blocking variant for callers already off the UI thread: no request id, no events, no cache
    /// update, and no wait on the position post. The entity comes from RemoteEntityFactory as a new
    /// object rather than being merged into an existing one.
    /// </summary>
    public static RemoteActionResult GetFileDetailsSync (long fileId)
    {
      Utilities.Utilities.LogEntityAttemptedNetworkOperation (typeof (File));

      var urlConnection =
        Utilities.Utilities.OpenUrlConnection (
          string.Format ("https://api.put.io/v2/files/{0}?oauth_token=", fileId) + Utilities.Utilities.GetUserToken (), "GET");

      try
      {
        urlConnection.Connect ();

        string content;

        using (var streamReader = new System.IO.StreamReader (urlConnection.InputStream))
          content = streamReader.ReadToEnd ();
        urlConnection.Disconnect ();

        var rootObject = JObject.Parse (content);
        var status = rootObject.GetValue ("status").Value<string> ().Trim ().ToLower () == "ok";

        JToken token;

        if (status && rootObject.TryGetValue ("file", out token))
        {
          var item = Helpers.RemoteEntityFactory.ParseFileEntity (token.Value<JObject> ());

          Utilities.Utilities.LogEntitySuccessfulNetworkOperation (typeof (File));

          return new RemoteActionResult (item, RemoteActionStatus.Success);
        }
        else
        {
          Utilities.Utilities.LogEntityFailedNetworkOperation (typeof (File));
          return new RemoteActionResult (null, Utilities.Utilities.GetActionStatus (urlConnection));
        }
      }
      catch (Exception er)
      {
        // Exceptions are turned into a failed result with no item instead of being thrown.
        Utilities.Utilities.LogEntityFailedNetworkOperation (typeof (File), er);
        return new RemoteActionResult (null, Utilities.Utilities.GetActionStatus (urlConnection));
      }
    }

    public void GetDownloadLink (IRequestIdContainer requestIdContainer)
    {
      if (requestIdContainer == null) return;

      var hashCode = Utilities.Utilities.GetNextRequestId ();
      requestIdContainer.SetRequestId (hashCode);

      Utilities.Utilities.LogEntityUpdateOperation (GetType ());

      ThreadPool.QueueUserWorkItem (rId =>
      {
        try
        {
          Utilities.Utilities.LogEntityAttemptedNetworkOperation (GetType ());
          var url = string.Format ("https://api.put.io/v2/files/{0}/download?oauth_token=", Id) + Utilities.Utilities.GetUserToken ();

          var connection = Utilities.Utilities.OpenUrlConnection (url, "GET");
          connection.Connect ();
          // The response code is read before disconnecting; only a temporary redirect counts as
          // success.
          var responseCode = connection.ResponseCode;
          connection.Disconnect ();

          if (responseCode == HttpStatus.MovedTemp)
          {
            // The first Location header value is the link handed to listeners.
            var downloadLink = connection.HeaderFields["Location"].First ();

            Utilities.Utilities.LogEntitySuccessfulNetworkOperation (GetType ());
            if (OnFileDownloadLinkReceived != null)
            {
              OnFileDownloadLinkReceived (this, downloadLink, RemoteActionStatus.Success, (long)rId);
            }
          }
          else
          {
            Utilities.Utilities.LogEntityFailedNetworkOperation (GetType ());
            if (OnFileDownloadLinkReceived != null)
            {
              // Any other code yields a null link and the status derived from the connection.
              OnFileDownloadLinkReceived (this, null, Utilities.Utilities.GetActionStatus (connection), (long)rId);
            }
          }
        }
        catch (Exception e)
        {
          Utilities.Utilities.LogEntityFailedNetworkOperation (GetType (), e);

          if (OnFileDownloadLinkReceived != null)
          {
            // Exceptions report a null link with Failed directly, without asking the connection
            // for a status.
            OnFileDownloadLinkReceived (this, null, RemoteActionStatus.Failed, (long)rId);
          }
        }
      }, hashCode);
    }

    /// <summary>
    /// Shares several files with friends in one POST. The file list is copied to an array before
    /// queueing, so later changes to the caller's sequence do not affect the request.
    /// </summary>
    public static void Share (IRequestIdContainer requestIdContainer, IEnumerable<File> fileList, params Friend[] friendList)
    {
      if (requestIdContainer == null) return;

      var hashCode = Utilities.Utilities.GetNextRequestId ();
      requestIdContainer.SetRequestId (hashCode);

      Utilities.Utilities.LogEntityUpdateOperation (typeof (File));

      var shareDetails = new object[] { hashCode, fileList.ToArray (), friendList };

      ThreadPool.QueueUserWorkItem (objDetails =>
      {
        Utilities.Utilities.LogEntityAttemptedNetworkOperation (typeof (File));

        var args = (object[])objDetails;
        var rId = (long)args[0];
        var fl = (File[])args[1];
        var frl = (Friend[])args[2];

        try
        {
          // Ids and friend names are comma-joined, e.g. ids 12 and 34 with friends f1 and f2 give
          // "file_ids=12,34&friends=f1,f2"; an empty list makes Aggregate throw and ends in the
          // catch as Failed.
          var ids = fl.Select (i => (i.Id.GetValueOrDefault (long.MaxValue)).ToString ()).Aggregate ((a, b) => a + "," + b);
          var objFriendList = frl.Select (i => i.Name).Aggregate ((a, b) => a + "," + b);

          var data = "file_ids=" + ids + "&friends=" + objFriendList;
          var url = "https://api.put.io/v2/files/share?oauth_token=" + Utilities.Utilities.GetUserToken ();

          var rsp = Utilities.Utilities.DoPost (url, data, PostType.FormUrlEncoded, false, false);
          // A null body leaves response null, so the check below fails; a reply without a status
          // field throws and is reported as Failed.
          var response = rsp.DataRead != null ? JObject.Parse (rsp.DataRead) : null;

          if (rsp.ActionStatus.Equals (true) && response?.GetValue ("status").Value<string> ().Trim ().ToLower () == "ok")
          {
            // Every shared file is added to SharedFileCache before listeners learn of success.
            foreach (var i in fl) SharedFileCache.GetInstance ().AddFileAsShared (i);

            if (OnFileShared != null)
            {
              OnFileShared (fl, frl, FileShareActionStatus.Success, rId);
            }
          }
          else
          {
            Utilities.Utilities.LogEntitySuccessfulNetworkOperation (typeof (File));

            if (OnFileShared != null)
            {
              OnFileShared (fl, frl, FileShareActionStatus.Failed, rId);
            }
          }
        }
        catch (Exception er)
        {
          Utilities.Utilities.LogEntityFailedNetworkOperation (typeof (File), er);

          if (OnFileShared != null)
          {
            OnFileShared (fl, frl, FileShareActionStatus.Failed, rId);
          }
        }
      }, shareDetails);
    }

    /// <summary>
    /// Shares this file publicly by mail; the three text values are URL-encoded on the worker
    /// before building the form body.
    /// </summary>
    public void Share (IRequestIdContainer requestIdContainer, string senderName, string message, string receiverEmailAddress)
    {
      if (requestIdContainer == null)
      {
        return;
      }

      var hashcode = Utilities.Utilities.GetNextRequestId ();
      requestIdContainer.SetRequestId (hashcode);

      Utilities.Utilities.LogEntityUpdateOperation (GetType ());

      var shareDetails = new object[] { hashcode, senderName, message, receiverEmailAddress };

      ThreadPool.QueueUserWorkItem (objDetails =>
      {
        Utilities.Utilities.LogEntityAttemptedNetworkOperation (typeof(File));
        var a = (object[])objDetails;
        var rId = (long)a[0];
        var sName = (string)a[1];
        var msg = (string)a[2];
        var rEmailAddr = (string)a[3];

        try
        {
          sName = HttpUtility.UrlEncode (sName);
          msg = HttpUtility.UrlEncode (msg);
          rEmailAddr = HttpUtility.UrlEncode (rEmailAddr);

          var data = "sender_name=" + sName + "&sender_message=" + msg + "&receiver_mail=" + rEmailAddr;
          var url = string.Format ("https://api.put.io/v2/files/{0}/share_public?oauth_token=",
                                  Id) + Utilities.Utilities.GetUserToken ();

          var res = Utilities.Utilities.DoPost (url, data, PostType.FormUrlEncoded, false, false);
          // A body that is not JSON throws here and the catch reports Failed.
          var response = res.DataRead != null ? JObject.Parse (res.DataRead) : null;

          // A missing body reports Failed without logging the failure.
          if (response == null)
          {
            if (OnFileSharedPublicly != null)
            {
              OnFileSharedPublicly (this, FileShareActionStatus.Failed, rId);
            }
          }

          else if (res.ActionStatus && response.GetValue ("status").Value<string> ().Trim ().ToLower () == "ok")
          {
            Utilities.Utilities.LogEntitySuccessfulNetworkOperation (typeof (File));

            if (OnFileSharedPublicly != null)
            {
              OnFileSharedPublicly (this, FileShareActionStatus.Success, rId);
            }
          }
          else
          {
            // Only a failed POST is checked for the limit error; the message is trimmed and
            // upper-cased before the match.
            if (!res.ActionStatus)
            {
              try
              {
                var errorMessage = response.GetValue ("error_message").Value<string> ().Trim ().ToUpper ();

                if (errorMessage == "PUBLIC_SHARE_EXCEEDED_LIMIT")
                {
                  Utilities.Utilities.LogEntityFailedNetworkOperation (typeof (File));

                  if (OnFileSharedPublicly != null)
                  {
                    OnFileSharedPublicly (this, FileShareActionStatus.MaxSharingLimitReached,  rId);
                  }

                  // Returning here keeps the general failure below from also firing.
                  return;
                }
              }
              catch
              {
              }
            }

            Utilities.Utilities.LogEntityFailedNetworkOperation (typeof (File));

            if (OnFileSharedPublicly != null)
            {
              OnFileSharedPublicly (this, FileShareActionStatus.Failed, rId);
            }
          }
        }
        catch (Exception er)
        {
          Utilities.Utilities.LogEntityFailedNetworkOperation (typeof (File), er);

          if (OnFileSharedPublicly != null)
          {
            OnFileSharedPublicly (this, FileShareActionStatus.Failed, rId);
          }
        }
      }, shareDetails);
    }

    /// <summary>
    /// Posts StartFrom as the time value and keeps the task so a later details load waits for it.
    /// </summary>
    public void UpdateCurrentPosition ()
    {
      Utilities.Utilities.LogEntityUpdateOperation (GetType ());

      // This call raises no event and ignores the POST result.
      _positionUpdate = Task.Run (() =>
      {
        Utilities.Utilities.LogEntityAttemptedNetworkOperation (GetType ());
        // The cast truncates, so 12.9 is sent as 12, and a null StartFrom sends 0.
        var data = string.Format ("time={0}", (int)StartFrom.GetValueOrDefault ());
        var url = string.Format ("https://api.put.io/v2/files/{0}/start-from/set?oauth_token=",
                                 Id) + Utilities.Utilities.GetUserToken ();

        Utilities.Utilities.DoPost (url, data, PostType.FormUrlEncoded, true, false);
      });
    }

    /// <summary>
    /// Equal only for the same runtime type and equal Id; a subclass instance never equals a base
    /// File, and two instances with null Ids are equal.
    /// </summary>
    public override bool Equals (object obj)
    {
      if (obj == null || !(obj is File))
      {
        return false;
      }
      else
      {
        if (obj.GetType () == GetType ())
        {
          return ((File)obj).Id == Id;
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Invalid JSON text throws from JObject.Parse before any File is built.
    /// </summary>
    public static File Parse (string jsonContent)
    {
      return File.Parse (JObject.Parse (jsonContent));
    }

    /// <summary>
    /// Goes through the JObject constructor, so Update runs and may raise OnFileDetailsUpdated.
    /// </summary>
    public static File Parse (JObject jsonObj)
    {
      return new File (jsonObj);
    }

    /// <summary>
    /// For each handler except the details-updated one, requestId is the id the method first gave
    /// the caller's container.
    /// </summary>
    public delegate void FileDetailsReceivedEventHandler (File sender, RemoteActionStatus actionStatus, long requestId);
    public delegate void FileDownloadLinkReceivedEventHandler (File sender, string downloadLink, RemoteActionStatus actionStatus, long requestId);
    public delegate void FileDeletedEventHandler (File sender, RemoteActionStatus actionStatus, long requestId);
    public delegate void FileRenamedEventHandler (File sender, RemoteActionStatus actionStatus, long requestId);
    public delegate void FileDetailsUpdatedEventHandler (File sender);
    public delegate void FileSharedPubliclyEventHandler (File sender, FileShareActionStatus actionStatus, long requestId);
    /// <summary>
    /// Gets the array of files sent and the friends named, whatever the outcome.
    /// </summary>
    public delegate void FileSharedEventHandler (IEnumerable<File> sender, Friend[] friends, FileShareActionStatus actionStatus, long requestId);
  }
}
