/*
 * Models put.io shares and public links as entities. Each is filled from API JSON, stored through
 * SQLite attributes, and carries display names for an item-information dialog. SharedFile and
 * SharedLink build themselves by deserializing JSON into a temporary instance, then copying every
 * public read-write property across by reflection. Their network methods take an
 * IRequestIdContainer and give it a fresh request id. They then run the HTTP call on a thread-pool
 * thread, update SharedFileCache on success, and report through static events that carry that id.
 * UserFile is the nested file record inside a link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Graphics;
using Android.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
	/// <summary>
	/// A file the user has shared, either returned by the shared-files endpoint or converted from a
	/// File by FromFile. The Register attribute gives it a fixed Java-side name for Android
	/// interop.
	/// </summary>
	[Register("putio.client.android.code.classes.entities.SharedFile")]
	public class SharedFile : JsonSerializable
	{
		/// <summary>
		/// Handler for the list result. The list is null whenever the request or the status check
		/// fails, and requestId is the id that was handed to the caller's container.
		/// </summary>
		public delegate void SharedFileListReceivedEventHandler(List<SharedFile> sharedFile, RemoteActionStatus remoteActionStatus, long requestId);

		public delegate void SharedFileUnshared(SharedFile sharedFile, RemoteActionStatus remoteActionStatus, long requestId);

		/// <summary>
		/// Static, so every subscriber hears the result of every request and should compare
		/// requestId with the id its own container received. It is raised on a thread-pool thread,
		/// not the UI thread.
		/// </summary>
		public static event SharedFileListReceivedEventHandler OnSharedFileListReceived;

		public static event SharedFileUnshared OnSharedFileUnshared;

		[JsonSerializableField(JsonFieldName = "id")]
		[ItemInformationDialogVisibleField(DisplayName = "File Id")]
		[PrimaryKey]
		public long? Id { get; set; }

		[JsonSerializableField(JsonFieldName = "name")]
		[ItemInformationDialogVisibleField(DisplayName = "File Name")]
		public string FileName { get; set; }

		[JsonSerializableField(JsonFieldName = "content_type")]
		[ItemInformationDialogVisibleField(DisplayName = "Content Type")]
		public string ContentType { get; set; }


		[JsonSerializableField(JsonFieldName = "crc32")]
		[ItemInformationDialogVisibleField(DisplayName = "CRC 32")]
		public string Crc32 { get; set; }

		[JsonSerializableField(JsonFieldName = "created_at", ConvertInFormat = "yyyy-MM-ddTHH:mm:ss",
			ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss")]
		[ItemInformationDialogVisibleField(DisplayName = "Created At")]
		public DateTime? CreatedAt { get; set; }

		[JsonSerializableField(JsonFieldName = "first_accessed_at", ConvertInFormat = "yyyy-MM-ddTHH:mm:ss",
			ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss")]
		[ItemInformationDialogVisibleField(DisplayName = "First Accessed At")]
		public DateTime? FirstAccessedAt { get; set; }


		[JsonSerializableField(JsonFieldName = "icon")]
		public string IconLocation { get; set; }

		[JsonSerializableField(JsonFieldName = "is_mp4_available")]
		public bool? IsMp4Available { get; set; }

		[JsonSerializableField(JsonFieldName = "is_shared")]
		public bool? IsShared { get; set; }

		[JsonSerializableField(JsonFieldName = "opensubtitles_hash")]
		public string OpenSubtitlesHash { get; set; }

		[JsonSerializableField(JsonFieldName = "screenshot")]
		public string ScreenshotLocation { get; set; }

		[JsonSerializableField(JsonFieldName = "size")]
		[ItemInformationDialogVisibleField(DisplayName = "File Size")]
		public long? FileSize { get; set; }

		[JsonSerializableField(JsonFieldName = "parent_id")]
		public long? ParentId { get; set; }

		/// <summary>
		/// Ignored by SQLite, so the enum is stored through FileTypeAsInt instead. It is read from
		/// JSON with the given converter.
		/// </summary>
		[JsonSerializableField(JsonFieldName = "file_type", EnumConverter = typeof(FileTypeEnumConverter))]
		[Ignore]
		public FileType? TypeOfFile { get; set; }

		[JsonSerializableField(JsonFieldName = "folder_type", EnumConverter = typeof(FolderTypeEnumConverted))]
		[Ignore]
		public FolderType? TypeOfFolder { get; set; }

		[JsonSerializableField(JsonFieldName = "shared_with")]
		public int? SharedWith { get; set; }

		/// <summary>
		/// Reads 8 when TypeOfFile is unset, so the stored column is never null. The setter casts
		/// any int without a range check, so an undefined number becomes an enum value with no
		/// name.
		/// </summary>
		public int FileTypeAsInt
		{
			get => (int?)TypeOfFile ?? 8;
			set => TypeOfFile = (FileType)value;
		}


		/// <summary>
		/// Same pattern for the folder type, with 2 as the value read when TypeOfFolder is unset.
		/// </summary>
		public int FolderTypeAsInt
		{
			get => (int?)TypeOfFolder ?? 2;
			set => TypeOfFolder = (FolderType)value;
		}

		/// <summary>
		/// Filled only by Update(SharedFile) when something changed, where FileSize is passed
		/// through ToHumanReadableSize. FromFile leaves it unset.
		/// </summary>
		[Ignore()]
		public string HumanReadableFileSize { get; set; }

		/// <summary>
		/// Private, so the reflective copy in Update never touches it. It holds the icon bitmap
		/// after the first lookup.
		/// </summary>
		[Ignore()]
		private Bitmap _iconImage { get; set; }
		[Ignore()]
		private Bitmap _screenshotImage { get; set; }

		/// <summary>
		/// Returns null when there is no location. Otherwise the first read asks ImageCache and
		/// keeps the bitmap, and later reads reuse it even if IconLocation has since changed. A
		/// null from the cache is not kept, so the next read asks again.
		/// </summary>
		public Bitmap IconImage
		{
			get
			{
				if (IconLocation == null)
					return null;
				if (_iconImage != null)
					return _iconImage;
				_iconImage = ImageCache.GetInstance().Find(IconLocation);
				return _iconImage;
			}
		}

		/// <summary>
		/// this is not in UI Thread. be careful
		/// </summary>
		public Bitmap ScreenshotImage
		{
			// Unlike IconImage, this asks ImageCache on every read and overwrites the private
			// field each time.
			get
			{
				if (ScreenshotLocation == null)
					return null;
				_screenshotImage = ImageCache.GetInstance().Find(ScreenshotLocation);
				return _screenshotImage;
			}
		}

		/// <summary>
		/// A public field, not a property, so Update neither reads nor copies it and the selection
		/// stays as it was.
		/// </summary>
		public bool IsSelected;

		public SharedFile()
		{

		}

		/// <summary>
		/// Builds from JSON through Update, then clears both bitmap fields. The bool returned by
		/// Update is discarded here.
		/// </summary>
		public SharedFile(JObject jsonObject)
		{
			Update(jsonObject);
			_iconImage = null;
			_screenshotImage = null;
		}

		/// <summary>
		/// Deserializes into a throwaway instance first, so both entry points share the copy logic
		/// in Update(SharedFile). Returns whether any property was written.
		/// </summary>
		protected bool Update(JObject jsonObject)
		{
			var entityFile = new SharedFile();
			entityFile.Deserialize(jsonObject);
			return Update(entityFile);
		}


		public bool Update(SharedFile fileDetails)
		{
			bool updatedAnything = false;

			// Copies each public instance property that has both a getter and a setter. IconImage
			// and ScreenshotImage have no setter and the bitmap holders are private, so they are
			// skipped. FileTypeAsInt and FolderTypeAsInt are included, so a source with a null
			// TypeOfFile reads 8 through FileTypeAsInt, and setting it stores FileType 8 into this
			// object.
			foreach (var property in GetType().GetProperties(System.Reflection.BindingFlags.Public |
			                                                 System.Reflection.BindingFlags.Instance)
				.Where(i => i.CanWrite && i.CanRead))
			{
				var currentValue = property.GetValue(this);
				var updatedValue = property.GetValue(fileDetails);
				// The == on the boxed values compares references. Two nulls count as equal, but
				// equal non-null numbers, dates or booleans are separate boxes, so they are copied
				// and counted as a change.
				if (currentValue == updatedValue)
					continue;
				updatedAnything = true;
				property.SetValue(this, updatedValue);
			}

			if (updatedAnything)
			{
				// A null FileSize is formatted as a size of 0.
				HumanReadableFileSize = Utilities.Utilities.ToHumanReadableSize(FileSize ?? 0);
			}

			return updatedAnything;
		}

		/// <summary>
		/// Copies the File's values one by one. SharedWith is always set to 1, while
		/// HumanReadableFileSize and IsSelected stay at their defaults.
		/// </summary>
		public static SharedFile FromFile(File file)
		{
			return new SharedFile()
			       {
				       Id = file.Id,
				       FileName = file.FileName,
				       ContentType = file.ContentType,
				       Crc32 = file.Crc32,
				       CreatedAt = file.CreatedAt,
				       FirstAccessedAt = file.FirstAccessedAt,
				       IsMp4Available = file.IsMp4Available,
				       IsShared = file.IsShared,
				       OpenSubtitlesHash = file.OpenSubtitlesHash,
				       ScreenshotLocation = file.ScreenshotLocation,
				       FileSize = file.FileSize,
				       ParentId = file.ParentId,
				       TypeOfFile = file.TypeOfFile,
				       TypeOfFolder = file.TypeOfFolder,
				       SharedWith = 1,
				       IconLocation = file.IconLocation
			       };
		}

		/// <summary>
		/// With a null container nothing is sent and no event is raised. Otherwise the container
		/// receives the new id before the work is queued, so the id is in place before any callback
		/// carrying it can fire.
		/// </summary>
		public void Unshare(IRequestIdContainer requestIdContainer)
		{

			if (requestIdContainer == null)
				return;


			long requestId = Utilities.Utilities.GetNextRequestId();

			requestIdContainer.SetRequestId(requestId);
			// The id is passed as the work item's state and unboxed from rId. Everything inside
			// runs on a thread-pool thread.
			ThreadPool.QueueUserWorkItem(rId =>
			                             {

				                             // The form body asks the API to stop sharing with
				                             // everyone, while the file id and the user token
				                             // travel in the URL.
				                             string serializedData = "shares=everyone";
				                             string url = "https://api.put.io/v2/files/" + Id +
				                                          "/unshare?oauth_token=" +
				                                          Utilities.Utilities.GetUserToken();

				                             HttpActionResult httpActionResult =
					                             Utilities.Utilities.DoPost(url, serializedData,
						                             PostType.FormUrlEncoded);

				                             // On a transport failure the status comes from the
				                             // connection object and the cache is left untouched.
				                             if ((httpActionResult.ActionStatus == false))
				                             {

					                             OnSharedFileUnshared?.Invoke(this,
						                             Utilities.Utilities.GetActionStatus(
							                             httpActionResult.ConnectionObject), (long)rId);
					                             return;

				                             }

				                             // A body without a readable "status" field is
				                             // reported through the callback.
				                             bool status = Utilities.Utilities.IsStatusOk(httpActionResult.DataRead);

				                             if (status)
				                             {
					                             // The cache entry is removed before subscribers hear
					                             // Success, so a handler that rereads the cache no
					                             // longer finds this file.
					                             SharedFileCache.GetInstance().RemoveSharedFile(this);
					                             OnSharedFileUnshared?.Invoke(this,
						                             RemoteActionStatus.Success, (long)rId);
					                             return;
				                             }

				                             // The request went through, but the body's status was
				                             // not ok.
				                             OnSharedFileUnshared?.Invoke(this,
					                             Utilities.Utilities.GetActionStatus(
						                             httpActionResult.ConnectionObject), (long)rId);
			                             }
			                             , requestId);
		}
		
		
		/// <summary>
		/// Follows the same request-id and event pattern as Unshare, but fetches the whole list of
		/// shared files.
		/// </summary>
		public static void GetAllSharedFiles(IRequestIdContainer requestIdContainer)
		{
			if (requestIdContainer == null)
				return;
			
			
			long requestId = Utilities.Utilities.GetNextRequestId();

			requestIdContainer.SetRequestId(requestId);
			ThreadPool.QueueUserWorkItem(rId =>
			                             {
				                             string url = "https://api.put.io/v2/files/shared" + "?oauth_token=" +
				                                          Utilities.Utilities.GetUserToken();

				                             HttpActionResult httpActionResult =
					                             Utilities.Utilities.DoGet(url);

				                             if ((httpActionResult.ActionStatus == false))
				                             {

					                             OnSharedFileListReceived?.Invoke(null,
						                             Utilities.Utilities.GetActionStatus(
							                             httpActionResult.ConnectionObject), (long)rId);
					                             return;

				                             }

				                             // Parsed only after the transport reports success.
				                             // The status check trims and lower-cases the value,
				                             // so " OK " also counts as ok.
				                             var jsonObject =
					                             JObject.Parse(httpActionResult.DataRead);

				                             bool status =
					                             (jsonObject.GetValue("status").Value<string>()
						                             .Trim()
						                             .ToLower() == "ok");

				                             if (status)
				                             {

					                             // Each element of the shared array goes through
					                             // RemoteEntityFactory.ParseSharedFile, and elements
					                             // it returns null for are dropped. The list can
					                             // therefore be shorter than the array, and an empty
					                             // array gives an empty list, not null.
					                             var sharedFileListToken = jsonObject.GetValue("shared").ToArray();
					                             var sharedFileList = sharedFileListToken.Select(i =>
						                             RemoteEntityFactory.ParseSharedFile(i.Value<JObject>()))
						                             .Where(i => i != null)
						                             .ToList();

					                             // The cache is recorded before the event fires, so
					                             // handlers can read it directly.
					                             SharedFileCache.GetInstance().RecordSharedFiles(sharedFileList);

					                             OnSharedFileListReceived?.Invoke(sharedFileList,
						                             RemoteActionStatus.Success, (long)rId);

					                             return;
				                             }

				                             OnSharedFileListReceived?.Invoke(null,
					                             Utilities.Utilities.GetActionStatus(
						                             httpActionResult.ConnectionObject), (long)rId);
			                             }
			                             , requestId);
			
		}

	}
	
	/// <summary>
	/// A public link to a file, using the same JSON-copy and request-id patterns as SharedFile. Its
	/// Update returns nothing and fills no derived fields.
	/// </summary>
	public class SharedLink : JsonSerializable
	{
		
		/// <summary>
		/// Carries the link whose deletion finished, its outcome, and the id that this link's
		/// Unshare handed to the container.
		/// </summary>
		public delegate void SharedFileLinkUnshared(SharedLink sharedFile, RemoteActionStatus remoteActionStatus, long requestId);
		public delegate void SharedFileLinksReceivedEventHandler(List<SharedLink> sharedFile, RemoteActionStatus remoteActionStatus, long requestId);

		/// <summary>
		/// Static like SharedFile's events, so all subscribers receive every result on a
		/// thread-pool thread and should filter by requestId.
		/// </summary>
		public static event SharedFileLinksReceivedEventHandler OnSharedFileLinksReceived;
		public static event SharedFileLinkUnshared OnSharedFileLinkUnshared;


		[JsonSerializableField(JsonFieldName = "id")]
		[ItemInformationDialogVisibleField(DisplayName = "Id")]
		[PrimaryKey]
		public long? Id { get; set; }


		[JsonSerializableField(JsonFieldName = "created_at", ConvertInFormat = "yyyy-MM-ddTHH:mm:ss",
			ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss")]
		[ItemInformationDialogVisibleField(DisplayName = "Created At")]
		public DateTime? CreatedAt { get; set; }

		[JsonSerializableField(JsonFieldName = "expiration_date", ConvertInFormat = "yyyy-MM-ddTHH:mm:ss",
			ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss")]
		[ItemInformationDialogVisibleField(DisplayName = "Will Expire At")]
		public DateTime? ExpirationDateTime { get; set; }

		[JsonSerializableField(JsonFieldName = "receiver_mail")]
		public string ReceiverMail { get; set; }

		/// <summary>
		/// A nested JSON object read into a UserFile. Update copies this reference, not the
		/// UserFile's own values.
		/// </summary>
		[JsonSerializableField(JsonFieldName = "user_file")]
		public UserFile UserFileInfo { get; set; }
		
		[Ignore()]
		private Bitmap _screenshotImage { get; set; }

		public SharedLink()
		{
		}

		public SharedLink(JObject jsonObject)
		{
			Update(jsonObject);
			_screenshotImage = null;
		}


		protected void Update(JObject jsonObject)
		{
			var sharedLink = new SharedLink();
			sharedLink.Deserialize(jsonObject);
			Update(sharedLink);
		}


		/// <summary>
		/// The same reflective copy as SharedFile.Update, with the same reference comparison, but
		/// nothing records whether a value changed.
		/// </summary>
		public void Update(SharedLink fileDetails)
		{
			foreach (var property in GetType().GetProperties(System.Reflection.BindingFlags.Public |
			                                                 System.Reflection.BindingFlags.Instance)
				.Where(i => i.CanWrite && i.CanRead))
			{
				var currentValue = property.GetValue(this);
				var updatedValue = property.GetValue(fileDetails);
				if (currentValue == updatedValue)
					continue;
				property.SetValue(this, updatedValue);
			}

		}
		

		public void Unshare(IRequestIdContainer requestIdContainer)
		{

			if (requestIdContainer == null)
				return;


			long requestId = Utilities.Utilities.GetNextRequestId();

			requestIdContainer.SetRequestId(requestId);
			ThreadPool.QueueUserWorkItem(rId =>
			                             {

				                             // The link is removed with an HTTP DELETE on its own
				                             // id rather than a form POST.
				                             string url = "https://api.put.io/v2/files/public/list/" + Id +
				                                          "?oauth_token=" +
				                                          Utilities.Utilities.GetUserToken();

				                             var httpActionResult =
					                             Utilities.Utilities.DoDelete(url);

				                             if ((httpActionResult.ActionStatus == false))
				                             {

					                             OnSharedFileLinkUnshared?.Invoke(this,
						                             Utilities.Utilities.GetActionStatus(
							                             httpActionResult.ConnectionObject), (long)rId);
					                             return;

				                             }

				                             // The body's status field decides between Success and
				                             // the connection-derived status.
				                             bool status = Utilities.Utilities.IsStatusOk(httpActionResult.DataRead);

				                             if (status)
				                             {
					                             // The cache entry goes before the Success event, so
					                             // handlers see the cache without this link.
					                             SharedFileCache.GetInstance().RemoveSharedLink(this);
					                             OnSharedFileLinkUnshared?.Invoke(this,
						                             RemoteActionStatus.Success, (long)rId);
					                             return;
				                             }

				                             OnSharedFileLinkUnshared?.Invoke(this,
					                             Utilities.Utilities.GetActionStatus(
						                             httpActionResult.ConnectionObject), (long)rId);
			                             }
			                             , requestId);
		}
		
		public static void GetAllSharedLinks(IRequestIdContainer requestIdContainer)
		{
			if (requestIdContainer == null)
				return;
			

			long requestId = Utilities.Utilities.GetNextRequestId();

			requestIdContainer.SetRequestId(requestId);
			ThreadPool.QueueUserWorkItem(rId =>
			                             {
				                             string url = "https://api.put.io/v2/files/public/list"
				                                          + "?oauth_token=" +
				                                          Utilities.Utilities.GetUserToken();

				                             var httpActionResult =
					                             Utilities.Utilities.DoGet(url);

				                             if ((httpActionResult.ActionStatus == false))
				                             {

					                             OnSharedFileLinksReceived?.Invoke(null,
						                             Utilities.Utilities.GetActionStatus(
							                             httpActionResult.ConnectionObject), (long)rId);
					                             return;

				                             }

				                             var jsonObject =
					                             JObject.Parse(httpActionResult.DataRead);

				                             bool status =
					                             (jsonObject.GetValue("status").Value<string>()
						                             .Trim()
						                             .ToLower() == "ok");

				                             if (status)
				                             {

					                             // Each element of links is parsed with
					                             // ParseSharedLink and kept as returned. Unlike the
					                             // shared-file list, null results are not filtered
					                             // out, so the cache and handlers may receive null
					                             // entries.
					                             var sharedFileListToken = jsonObject.GetValue("links").ToArray();
					                             var sharedFileList =
						                             sharedFileListToken.Select(i =>
							                             RemoteEntityFactory.ParseSharedLink(i.Value<JObject>()))
							                             .ToList();

					                             // The cache is recorded before the event fires, so
					                             // handlers can read it directly.
					                             SharedFileCache.GetInstance().RecordSharedLinks(sharedFileList);

					                             OnSharedFileLinksReceived?.Invoke(sharedFileList,
						                             RemoteActionStatus.Success, (long)rId);

					                             return;
				                             }

				                             OnSharedFileLinksReceived?.Invoke(null, Utilities.Utilities.GetActionStatus(
					                             httpActionResult.ConnectionObject), (long)rId);
			                             }
			                             , requestId);
			
		}
	


		

	}
	
	/// <summary>
	/// The file behind a SharedLink, holding only its id, name and screenshot location.
	/// </summary>
	[Register("putio.client.android.code.classes.entities.UserFile")]
	public class UserFile : JsonSerializable
	{
		[Ignore()]
		private Bitmap _screenshotImage { get; set; }

		[JsonSerializableField(JsonFieldName = "id")]
		[ItemInformationDialogVisibleField(DisplayName = "Id")]
		[PrimaryKey]
		public long? Id { get; set; }

		[JsonSerializableField(JsonFieldName = "name")]
		public string Name { get; set; }

		[JsonSerializableField(JsonFieldName = "screenshot")]
		public string ScreenshotLocation { get; set; }

		/// <summary>
		/// Returns null when there is no location, and otherwise looks the screenshot up in
		/// ImageCache on every read.
		/// </summary>
		public Bitmap ScreenshotImage
		{
			get
			{
				if (ScreenshotLocation == null)
					return null;
				_screenshotImage = ImageCache.GetInstance().Find(ScreenshotLocation);
				return _screenshotImage;
			}
		}

		public UserFile()
		{
		}
	}
}
