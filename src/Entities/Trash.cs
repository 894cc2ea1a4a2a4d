/*
 * Keeps a process-wide cache of the trash contents and runs the list, empty, delete and restore
 * calls against the remote API on thread-pool threads. Each public method first takes a new
 * request id and hands it to the caller's container. It later raises a static event carrying that
 * id, so listeners can tell which request a result belongs to. Results from network calls arrive
 * on a pool thread, not the caller's. Successful empty, delete and restore calls change the cached
 * list in place, while a successful fetch replaces it.
 */
using System.Collections.Generic;
using Android.Content;
using Humanizer;
using Android.App;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Utilities;
using System;
using System.Linq;
using System.Threading;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
	class Trash
	{
		/// <summary>
		/// Null means not loaded yet or the last load failed; an empty list while a load runs is
		/// the placeholder.
		/// </summary>
		static List<DeletedFile> _listOfTrashFiles;

		public static event TrashListReceivedEventHandler OnTrashListReceived;

		public delegate void TrashListReceivedEventHandler(List<DeletedFile> trashList, RemoteActionStatus actionStatus, long requestId);

		public static event TrashListClearedEventHandler OnTrashListCleared;

		public delegate void TrashListClearedEventHandler(RemoteActionStatus actionStatus, long requestId);

		public static event TrashFilesRemovedEventHandler OnTrashFilesRemoved;

		public delegate void TrashFilesRemovedEventHandler(List<DeletedFile> trashList, RemoteActionStatus actionStatus, long requestId);

		public static event TrashFilesRestoredEventHandler OnTrashFilesRestored;

		public delegate void TrashFilesRestoredEventHandler(List<DeletedFile> trashList, RemoteActionStatus actionStatus, long requestId);

		/// <summary>
		/// If _listOfTrashFiles is null, gets file list from remotely.
		/// Else it calls the received event inmediately with _listOfTrashFiles.
		/// </summary>
		/// <param name="requestIdContainer">The object that will store created RequestId for this operation.
		/// It is VERY IMPORTANT</param>
		/// <param name="forceReload">Forces the call for a new request if set to true.
		/// Returns the cached version if set to false.</param>
		public static void GetFileList(IRequestIdContainer requestIdContainer, bool forceReload = false)
		{
			// Without a container, no request is made and no event is raised.
			if (requestIdContainer == null)
				return;

			// The id is stored before any event fires, even on the cached path, so a listener
			// comparing ids already sees it.
			long requestId = Utilities.Utilities.GetNextRequestId();
			requestIdContainer.SetRequestId(requestId);

			// The cached path raises the event synchronously on the caller's thread.
			if (_listOfTrashFiles != null && !forceReload)
			{
				OnTrashListReceived?.Invoke(_listOfTrashFiles, RemoteActionStatus.Success, requestId);
				return;
			}

            // Create the empty trash list to protect to get called again and again.
            // Because of the thread creation problem here.
            List<DeletedFile> placeholder = null;
            // On a forced reload of an existing list, placeholder stays null and the old list
            // remains cached while the request runs. Meanwhile, other calls without forceReload
            // get the empty placeholder.
            if (_listOfTrashFiles == null)
                _listOfTrashFiles = placeholder = new List<DeletedFile>();

            // The request id is passed as the state object, so the callback receives it boxed and
            // casts it back with (long) rId.
            ThreadPool.QueueUserWorkItem(rId =>
			{

				string url = $"https://api.put.io/v2/trash/list?oauth_token={Utilities.Utilities.GetUserToken(null)}";
				HttpActionResult result = Utilities.Utilities.DoGet(url, null);

				if (!result.ActionStatus)
				{
					// The field is reset to null only if it still holds this call's placeholder. A
					// list stored by another request is kept, and so is the old list of a forced
					// reload, since then placeholder and the expected value are null while the
					// field is not.
					Interlocked.CompareExchange(ref _listOfTrashFiles, null, placeholder);
					OnTrashListReceived?.Invoke(null, Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), (long) rId);
					return;
				}

				try
				{
					var jsonObject = JObject.Parse(result.DataRead);
					// Status is trimmed and lower-cased first, so "OK " counts as ok.
					var jsonStatus = jsonObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

					if (jsonStatus)
					{
						// Each element of "files" becomes a DeletedFile through its JSON
						// constructor.
						JToken[] fileObjects = jsonObject.GetValue("files").ToArray();
						var fileList = fileObjects.Select(i => new DeletedFile(i.Value<JObject>())).ToList();
						// Replaces whatever the field held, placeholder included.
						_listOfTrashFiles = fileList;
						OnTrashListReceived?.Invoke(fileList, RemoteActionStatus.Success, (long) rId);
						return;
					}
				}
				catch (Exception)
				{
					// Parse errors and missing "status" or "files" keys land here and report
					// Failed, not a status read from the connection.
					Interlocked.CompareExchange(ref _listOfTrashFiles, null, placeholder);
					OnTrashListReceived?.Invoke(null, RemoteActionStatus.Failed, (long) rId);
					return;
				}

				// Reached when the JSON status is not ok.
				Interlocked.CompareExchange(ref _listOfTrashFiles, null, placeholder);
				OnTrashListReceived?.Invoke(null, Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), (long) rId);

			}, requestId);
		}

		/// <summary>
		/// Empties trash.
		/// </summary>
		public static void Clear(IRequestIdContainer requestIdContainer)
		{
			// As in GetFileList, a missing container drops the call silently.
			if (requestIdContainer == null)
				return;

			long requestId = Utilities.Utilities.GetNextRequestId();
			requestIdContainer.SetRequestId(requestId);

			ThreadPool.QueueUserWorkItem(rId =>
			{
				// The ids come from the cached list, not from the caller; a null id is sent as 0.
				// For ids 5 and 9 the body is "file_ids=5,9".
				string deletedFileIdList = string.Join(",", _listOfTrashFiles.Select(i => i.Id.GetValueOrDefault().ToString()));
				string postBody = $"file_ids={deletedFileIdList}";

				string url = $"https://api.put.io/v2/trash/empty?oauth_token={Utilities.Utilities.GetUserToken(null)}";
				HttpActionResult result = Utilities.Utilities.DoPost(url, postBody, PostType.FormUrlEncoded, true, false);

				if (!result.ActionStatus)
				{
					OnTrashListCleared?.Invoke(Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), (long) rId);
					return;
				}

				var jsonStatus = Utilities.Utilities.IsStatusOk(result.DataRead);

				if (jsonStatus)
				{
					// Cleared in place, so a listener still holding this list from an earlier
					// OnTrashListReceived sees it empty.
					_listOfTrashFiles.Clear();
					OnTrashListCleared?.Invoke(RemoteActionStatus.Success, (long) rId);
					return;
				}
				OnTrashListCleared?.Invoke(Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), (long) rId);
			}, requestId);
		}

		public static void RemoveTrash(IRequestIdContainer requestIdContainer, List<DeletedFile> deletedFiles)
		{
			if (requestIdContainer == null)
				return;

			// Each call gets its own id, even when several removals overlap.
			long requestId = Utilities.Utilities.GetNextRequestId();
			requestIdContainer.SetRequestId(requestId);

			ThreadPool.QueueUserWorkItem(rId =>
			{
				try
				{
					// Unlike Clear, the ids sent are those of the files passed in.
					string deletedFileIdList = string.Join(",", deletedFiles.Select(i => i.Id.GetValueOrDefault().ToString()));
					string postBody = $"file_ids={deletedFileIdList}";

					string url = $"https://api.put.io/v2/trash/delete?oauth_token={Utilities.Utilities.GetUserToken(null)}";
					HttpActionResult result = Utilities.Utilities.DoPost(url, postBody, PostType.FormUrlEncoded, true, false);

					if (!result.ActionStatus)
					{
						// Failure events carry the caller's own list, so a listener knows which
						// files stayed in the trash.
						OnTrashFilesRemoved?.Invoke(deletedFiles, Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), (long) rId);
						return;
					}

					var jsonObject = JObject.Parse(result.DataRead);
					var jsonStatus = jsonObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

					if (jsonStatus)
					{
						// Entries are matched by Id, not by reference, so instances built
						// elsewhere still remove the cached copies.
						_listOfTrashFiles.RemoveAll(i => deletedFiles.Any(ii => ii.Id == i.Id));
						OnTrashFilesRemoved?.Invoke(deletedFiles, RemoteActionStatus.Success, (long) rId);
					}
					else
						OnTrashFilesRemoved?.Invoke(deletedFiles, Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), (long) rId);
				}
				catch (Exception)
				{
					// Any exception, including malformed JSON, reports Failed with the caller's
					// list.
					OnTrashFilesRemoved?.Invoke(deletedFiles, RemoteActionStatus.Failed, (long) rId);
				}

			}, requestId);
		}

		public static void RestoreTrash(IRequestIdContainer requestIdContainer, List<DeletedFile> deletedFiles)
		{
			if (requestIdContainer == null)
				return;

			long requestId = Utilities.Utilities.GetNextRequestId();
			requestIdContainer.SetRequestId(requestId);

			ThreadPool.QueueUserWorkItem(rId =>
			{
				try
				{
					string deletedFileIdList = string.Join(",", deletedFiles.Select(i => i.Id.GetValueOrDefault().ToString()));
					string postBody = $"file_ids={deletedFileIdList}";

					string url = $"https://api.put.io/v2/trash/restore?oauth_token={Utilities.Utilities.GetUserToken(null)}";
					HttpActionResult result = Utilities.Utilities.DoPost(url, postBody, PostType.FormUrlEncoded, true, false);

					if (!result.ActionStatus)
					{
						OnTrashFilesRestored?.Invoke(deletedFiles, Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), (long) rId);
						return;
					}

					var jsonObject = JObject.Parse(result.DataRead);
					var jsonStatus = jsonObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

					if (jsonStatus)
					{
						// Restored files leave the trash, so the cache is pruned exactly as after
						// a delete.
						_listOfTrashFiles.RemoveAll(i => deletedFiles.Any(ii => ii.Id == i.Id));
						OnTrashFilesRestored?.Invoke(deletedFiles, RemoteActionStatus.Success, (long) rId);
					}
					else
						OnTrashFilesRestored?.Invoke(deletedFiles, Utilities.Utilities.GetActionStatus(result.ConnectionObject, false), (long) rId);
				}
				catch (Exception)
				{
					OnTrashFilesRestored?.Invoke(deletedFiles, RemoteActionStatus.Failed, (long) rId);
				}

			}, requestId);
		}
	}
}
