/*
 * Models the put.io account settings and reads and writes them through the v2 account/settings
 * endpoint. Each remote method takes an IRequestIdContainer and stores a new request id in it. It
 * then does its network work on a thread-pool thread and answers through OnAccountSettingsReceived
 * or OnAccountSettingsSaved with that id. GetSettings merges fetched values through Update, which
 * copies changed fields and raises OnAccountSettingsUpdated. The two sort-order methods post one
 * field and change the local value only after an "ok" reply, while SaveSettings posts the values
 * the instance already holds.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
	internal class AccountSettings : JsonSerializable
	{
		#region Delegates
		public delegate void AccountSettingsSavedEventHandler(AccountSettings settings,
			RemoteActionStatus actionStatus,
			long requestId);

		public delegate void AccountSettingsReceivedEventHandler(AccountSettings settings,
			RemoteActionStatus actionStatus,
			long requestId);

		public delegate void AccountSettingsUpdatedEventHandler(AccountSettings sender);
		#endregion

		#region Events
		public static event AccountSettingsUpdatedEventHandler OnAccountSettingsUpdated;
		public static event AccountSettingsSavedEventHandler OnAccountSettingsSaved;
		/// <summary>
		/// These static events are shared by all instances and raised on thread-pool threads;
		/// handlers tell requests apart by the request id, and the settings argument is the
		/// instance the call was made on.
		/// </summary>
		public static event AccountSettingsReceivedEventHandler OnAccountSettingsReceived;
		#endregion

		#region Properties
		[JsonSerializableField(JsonFieldName = "callback_url")]
		public string CallbackUrl { get; set; }
		[JsonSerializableField(JsonFieldName = "default_download_folder")]
		public int? DefaultDownloadFolder { get; set; }
		[JsonSerializableField(JsonFieldName = "is_invisible")]
		public bool? IsInvisible { get; set; }
		[JsonSerializableField(JsonFieldName = "locale")]
		public string Locale { get; set; }
		[JsonSerializableField(JsonFieldName = "next_episode")]
		public bool? LoadNextEpisode { get; set; }
		[JsonSerializableField(JsonFieldName = "pushover_token")]
		public string PushOverToken { get; set; }
		[JsonSerializableField(JsonFieldName = "sort_by", EnumConverter = typeof(FileSortTypeEnumConverter))]
		public File.FileSortType? SortFilesBy { get; set; }
		[JsonSerializableField(JsonFieldName = "transfer_sort_by", EnumConverter = typeof(TransferSortTypeEnumConverter))]
		public Transfer.TransferSortType? SortTransfersBy { get; set; }
		[JsonSerializableField(JsonFieldName = "start_from")]
		public bool? StartFromLastVideoLoc { get; set; }
		[JsonSerializableField(JsonFieldName = "subtitle_languages")]
		public string[] SubtitleLanguages { get; set; }
		[JsonSerializableField(JsonFieldName = "theater_mode")]
		public bool? IsTheaterModeOn { get; set; }
		[JsonSerializableField(JsonFieldName = "tunnel_route_name")]
		public string TunnelRouteName { get; set; }
		[JsonSerializableField(JsonFieldName = "use_private_download_ip")]
		public bool? UsePrivateDownloadIp { get; set; }
		[JsonSerializableField(JsonFieldName = "video_player")]
		public string VideoPlayer { get; set; }
		[JsonSerializableField(JsonFieldName = "trash_enabled")]
		public bool? TrashEnabled { get; set; }
		#endregion

		#region Public Methods
		public AccountSettings()
		{
		}

		/// <summary>
		/// With a null object Update returns at once, so every property keeps its default.
		/// </summary>
		public AccountSettings(JObject jsonObj)
		{
			Update(jsonObj);
		}

		public bool Update(JObject jsonObj)
		{
			if (jsonObj == null)
			{
				return false;
			}

			// Deserializing into a separate instance lets Update(AccountSettings) compare field by
			// field and raise the updated event at most once.
			AccountSettings newAccountSettings = new AccountSettings();
			newAccountSettings.Deserialize(jsonObj);
			return Update(newAccountSettings);
		}

		/// <summary>
		/// Walks the instance fields declared by this class, which include the storage behind its
		/// auto-implemented properties; the static events are not instance fields, so they are
		/// skipped. Each differing field is copied from settings, and any copy raises
		/// OnAccountSettingsUpdated once. settings must not be null, because every field is read
		/// from it.
		/// </summary>
		public bool Update(AccountSettings settings)
		{
			bool changed = false;
			foreach (FieldInfo field in GetType().GetFields(BindingFlags.DeclaredOnly |
			                                                BindingFlags.Instance |
			                                                BindingFlags.Public |
			                                                BindingFlags.NonPublic))
			{
				object val = field.GetValue(this);
				object newVal = field.GetValue(settings);

				if (val != newVal)
				{
					changed = true;
					field.SetValue(this, newVal);
				}
			}

			if (changed)
			{
				OnAccountSettingsUpdated?.Invoke(this);
			}

			return changed;
		}

		/// <summary>
		/// Unlike the other methods, this one opens the connection itself and reads the whole
		/// response stream before parsing; a null container skips the request entirely.
		/// </summary>
		public void GetSettings(IRequestIdContainer requestIdContainer)
		{
			if (requestIdContainer == null)
			{
				return;
			}

			long reqId = Utilities.Utilities.GetNextRequestId();
			requestIdContainer.SetRequestId(reqId);

			Utilities.Utilities.LogEntityUpdateOperation(GetType());
			System.Threading.ThreadPool.QueueUserWorkItem(rId =>
			{
				try
				{
					Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());
					var conn = Utilities.Utilities.OpenUrlConnection(
						"https://api.put.io/v2/account/settings?oauth_token=" + Utilities.Utilities.GetUserToken(null),
						"GET");
					string fileContents = null;

					conn.Connect();

					using (var sr = new System.IO.StreamReader(conn.InputStream))
					{
						fileContents = sr.ReadToEnd();
					}

					conn.Disconnect();

					// The top-level response object goes to Update only when its status is "ok"; a
					// missing status field throws and is reported as Failed.
					var jsonObj = JObject.Parse(fileContents);
					var status = jsonObj.GetValue("status").Value<string>().Trim().ToLower() == "ok";

					if (status)
					{
						Update(jsonObj);
					}

					Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());
					// An "ok" status reports Success directly; otherwise the result comes from the
					// connection through GetActionStatus.
					OnAccountSettingsReceived?.Invoke(this,
						status
							? RemoteActionStatus.Success
							: Utilities.Utilities.GetActionStatus(conn, false),
						(long)rId);
				}
				catch (Exception e)
				{
					Utilities.Utilities.LogEntityFailedNetworkOperation(GetType(), e);
					OnAccountSettingsReceived?.Invoke(this,
						RemoteActionStatus.Failed,
						(long)rId);
				}
			}, reqId);
		}

		/// <summary>
		/// Posts only the "sort_by" field. The local SortFilesBy changes, and
		/// OnAccountSettingsUpdated fires, only after an "ok" reply, and this happens before
		/// OnAccountSettingsSaved. Only the parsing of the reply is inside a try block.
		/// </summary>
		public void ChangeFileSortType(IRequestIdContainer requestIdContainer, File.FileSortType sortType)
		{
			if (requestIdContainer == null)
			{
				return;
			}

			long reqId = Utilities.Utilities.GetNextRequestId();
			requestIdContainer.SetRequestId(reqId);

			Utilities.Utilities.LogEntityUpdateOperation(GetType());
			System.Threading.ThreadPool.QueueUserWorkItem(rId =>
			{
				Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());
				// The body is built from a temporary instance carrying the requested sort order, so
				// this instance keeps its current value until the server answers.
				var postBody = new AccountSettings { SortFilesBy = sortType }.Serialize("sort_by");
				var url = "https://api.put.io/v2/account/settings?oauth_token=" + Utilities.Utilities.GetUserToken(null);
				var actionResult = Utilities.Utilities.DoPost(url, postBody, PostType.Json, true, false);

				// A failed post is reported through GetActionStatus with false, and the local sort
				// order stays as it was.
				if (!actionResult.ActionStatus)
				{
					Utilities.Utilities.LogEntityFailedNetworkOperation(GetType());
					OnAccountSettingsSaved?.Invoke(this,
						Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject,
							false),
						(long)rId);
					return;
				}

				// status is assigned inside the try, so an unparsable reply or one without a
				// status field reports Failed and leaves the local value unchanged.
				bool status;
				try
				{
					var jsonObj = JObject.Parse(actionResult.DataRead);
					status = jsonObj.Value<string>("status").Trim().ToLower() == "ok";
				}
				catch (Exception e)
				{
					Utilities.Utilities.LogEntityFailedNetworkOperation(GetType(), e);
					OnAccountSettingsSaved?.Invoke(this,
						RemoteActionStatus.Failed,
						(long) rId);
					return;
				}

				if (status)
				{
					SortFilesBy = sortType;
					OnAccountSettingsUpdated?.Invoke(this);
				}

				Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());
				OnAccountSettingsSaved?.Invoke(this,
					status
						? RemoteActionStatus.Success
						: Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject,
							false),
					(long) rId);
			}, reqId);
		}

		/// <summary>
		/// Mirrors ChangeFileSortType for "transfer_sort_by": one field is posted, SortTransfersBy
		/// is set and OnAccountSettingsUpdated is raised only on an "ok" reply, and then
		/// OnAccountSettingsSaved follows with the same request id.
		/// </summary>
		public void ChangeTransferSortType(IRequestIdContainer requestIdContainer, Transfer.TransferSortType sortType)
		{
			if (requestIdContainer == null)
			{
				return;
			}

			long reqId = Utilities.Utilities.GetNextRequestId();
			requestIdContainer.SetRequestId(reqId);

			Utilities.Utilities.LogEntityUpdateOperation(GetType());
			System.Threading.ThreadPool.QueueUserWorkItem(rId =>
			{
				Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());
				var postBody = new AccountSettings { SortTransfersBy = sortType }.Serialize("transfer_sort_by");
				var url = "https://api.put.io/v2/account/settings?oauth_token=" + Utilities.Utilities.GetUserToken(null);
				var actionResult = Utilities.Utilities.DoPost(url, postBody, PostType.Json, true, false);

				if (!actionResult.ActionStatus)
				{
					Utilities.Utilities.LogEntityFailedNetworkOperation(GetType());
					OnAccountSettingsSaved?.Invoke(this,
						Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject,
							false),
						(long) rId);
					return;
				}

				bool status;
				try
				{
					var jsonObj = JObject.Parse(actionResult.DataRead);
					status = jsonObj.Value<string>("status").Trim().ToLower() == "ok";
				}
				catch (Exception e)
				{
					Utilities.Utilities.LogEntityFailedNetworkOperation(GetType(), e);
					OnAccountSettingsSaved?.Invoke(this,
						RemoteActionStatus.Failed,
						(long) rId);
					return;
				}

				if (status)
				{
					SortTransfersBy = sortType;
					OnAccountSettingsUpdated?.Invoke(this);
				}

				Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());
				OnAccountSettingsSaved?.Invoke(this,
					status
						? RemoteActionStatus.Success
						: Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject,
							false),
					(long) rId);
			}, reqId);
		}

		/// <summary>
		/// Sends the values this instance currently holds, so callers set the properties before
		/// calling it. Ten fields are posted; sort_by and transfer_sort_by, which have their own
		/// methods, are left out, as are tunnel_route_name, video_player and trash_enabled.
		/// </summary>
		public void SaveSettings(IRequestIdContainer requestIdContainer)
		{
			if (requestIdContainer == null)
			{
				return;
			}

			long reqId = Utilities.Utilities.GetNextRequestId();
			requestIdContainer.SetRequestId(reqId);

			Utilities.Utilities.LogEntityUpdateOperation(GetType());
			System.Threading.ThreadPool.QueueUserWorkItem(rId =>
			{
				try
				{
					Utilities.Utilities.LogEntityAttemptedNetworkOperation(GetType());
					var postBody = Serialize("callback_url", "locale", "pushover_token",
						"subtitle_languages", "default_download_folder", "is_invisible",
						"next_episode", "start_from", "theater_mode",
						"use_private_download_ip");
					var url = "https://api.put.io/v2/account/settings?oauth_token=" +
					          Utilities.Utilities.GetUserToken(null);
					var actionResult = Utilities.Utilities.DoPost(url,
						postBody,
						PostType.Json,
						true,
						false);

					if (!actionResult.ActionStatus)
					{
						Utilities.Utilities.LogEntityFailedNetworkOperation(GetType());
						OnAccountSettingsSaved?.Invoke(this,
							Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject,
								false),
							(long) rId);
						return;
					}

					var jsonObj = JObject.Parse(actionResult.DataRead);
					var status = jsonObj.Value<string>("status").Trim().ToLower() == "ok";

					if (status)
					{
						// No field changes here, because the posted values came from this
						// instance; the event only tells listeners that the server accepted them.
						OnAccountSettingsUpdated?.Invoke(this);
					}

					Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());
					OnAccountSettingsSaved?.Invoke(this,
						status
							? RemoteActionStatus.Success
							: Utilities.Utilities.GetActionStatus(
								actionResult.ConnectionObject,
								false),
						(long) rId);
				}
				catch (Exception e)
				{
					// Any exception while serializing, posting or parsing is reported as Failed
					// with this request id.
					Utilities.Utilities.LogEntityFailedNetworkOperation(GetType(), e);
					OnAccountSettingsSaved?.Invoke(this,
						RemoteActionStatus.Failed,
						(long) rId);
				}
			}, reqId);
		}
		#endregion
	}
}
