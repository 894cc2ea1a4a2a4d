/*
 * Models the account record returned by the put.io account/info endpoint and keeps one shared copy
 * in AccountDetails. GetAccountDetails creates that copy on first use and calls GetDetails.
 * GetDetails fetches on a thread-pool thread, merges the "info" object into the instance through
 * Update, and reports the outcome through OnAccountDetailsReceived, tagged with a request id.
 * Update walks the public properties by reflection, merges the nested Storage and AccountSettings
 * objects through their own Update methods, and raises OnAccountDetailsUpdated once if anything
 * changed.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.Utilities;
using SQLite;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
	internal class Account : JsonSerializable
	{
		#region Static properties
		/// <summary>
		/// Shared instance set by GetAccountDetails; GetDetails refreshes it in place, so code
		/// holding this reference sees later updates.
		/// </summary>
		public static Account AccountDetails;
		#endregion
		#region Delegates
		public delegate void AccountDetailsUpdatedEventHandler(Account sender);
		public delegate void AccountDetailsReceivedEventHandler(Account sender,
			RemoteActionStatus actionStatus,
			long requestId);
		#endregion

		#region Events
		public static event AccountDetailsUpdatedEventHandler OnAccountDetailsUpdated;
		/// <summary>
		/// Raised from the thread-pool worker, not the caller's thread, once per GetDetails request
		/// whether it succeeded or failed; the id matches the one stored in the container.
		/// </summary>
		public static event AccountDetailsReceivedEventHandler OnAccountDetailsReceived;
		#endregion

		#region Properties
		[JsonSerializableField(JsonFieldName = "account_active")]
		public bool? IsAccountActive { get; set; }
		[JsonSerializableField(JsonFieldName = "user_id")]
		[PrimaryKey]
		public int? Id { get; set; }
		[JsonSerializableField(JsonFieldName = "username")]
		public string Username { get; set; }
		[JsonSerializableField(JsonFieldName = "mail")]
		public string EmailAddress { get; set; }
		[JsonSerializableField(JsonFieldName = "plan_expiration_date",
			ConvertInFormat = "yyyy-MM-ddTHH:mm:ss",
			ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss")]
		public DateTime? PlanExpiresAt { get; set; }
		[JsonSerializableField(JsonFieldName = "subtitle_languages")]
		public string[] SubtitleLanguages { get; set; }
		[JsonSerializableField(JsonFieldName = "avatar_url")]
		public string AvatarUrl { get; set; }
		[JsonSerializableField(JsonFieldName = "days_until_files_deletion")]
		public int? NumberOfDayUntilFileDeletion { get; set; }
		[JsonSerializableField(JsonFieldName = "simultaneous_download_limit")]
		public int? SimultaneousDownloadLimit { get; set; }
		[JsonSerializableField(JsonFieldName = "disk")]
		public Storage StorageDetails { get; set; }
		[JsonSerializableField(JsonFieldName = "settings")]
		public AccountSettings AccountSettingDetails { get; set; }
		[Ignore]
		public Bitmap AvatarImage { get; set; }
		#endregion

		#region Public Methods
		public Account()
		{
		}

		/// <summary>
		/// Seeds every property with a default first, so the nested Storage and AccountSettings
		/// exist for Update to merge into; with a null object Update does nothing and the defaults
		/// remain.
		/// </summary>
		public Account(JObject jsonObj)
		{
			IsAccountActive = false;
			Id = 0;
			Username = null;
			EmailAddress = null;
			PlanExpiresAt = DateTime.MinValue;
			SubtitleLanguages = null;
			AvatarUrl = null;
			NumberOfDayUntilFileDeletion = 0;
			SimultaneousDownloadLimit = 0;
			StorageDetails = new Storage();
			AccountSettingDetails = new AccountSettings();

			Update(jsonObj);
		}

		bool Update(JObject jsonObj)
		{
			if (jsonObj == null)
			{
				return false;
			}

			// Deserializing into a fresh instance lets Update(Account) compare old and new values
			// and raise the changed event at most once.
			Account newAccount = new Account(null);
			newAccount.Deserialize(jsonObj);
			return Update(newAccount);
		}

		/// <summary>
		/// Visits each public readable and writable property, AvatarImage included. A nested object
		/// that is null on this side is replaced by the other account's; otherwise the nested
		/// Update merges it and its result is OR-ed into changed, so one nested change is enough to
		/// raise the event.
		/// </summary>
		public bool Update(Account account)
		{
			bool changed = false;
			foreach (var propItem in GetType()
				.GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(i => i.CanWrite && i.CanRead))
			{
				object val = propItem.GetValue(this);
				object newVal = propItem.GetValue(account);

				if (propItem.PropertyType == typeof(Storage))
				{
					if (val == null)
					{
						changed = true;
						propItem.SetValue(this, newVal);
					}
					else
					{
						changed |= ((Storage) val).Update(newVal as Storage);
					}
				}
				else if (propItem.PropertyType == typeof(AccountSettings))
				{
					if (val == null)
					{
						changed = true;
						propItem.SetValue(this, newVal);
					}
					else
					{
						changed |= ((AccountSettings) val).Update(newVal as AccountSettings);
					}
				}
				else if (val != newVal)
				{
					changed = true;
					propItem.SetValue(this, newVal);
				}
			}

			if (changed)
			{
				OnAccountDetailsUpdated?.Invoke(this);
			}

			return changed;
		}

		/// <summary>
		/// A null container returns before any request id is issued. The id is stored in the
		/// container before the work is queued and travels to the worker as its state, so the
		/// caller can match the later received event.
		/// </summary>
		public void GetDetails(IRequestIdContainer requestIdContainer)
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

					var url = "https://api.put.io/v2/account/info?oauth_token=" + Utilities.Utilities.GetUserToken(null);
					HttpActionResult actionResult = Utilities.Utilities.DoGet(url,
						null);

					if (!actionResult.ActionStatus)
					{
						Utilities.Utilities.LogEntityFailedNetworkOperation(GetType());
						OnAccountDetailsReceived?.Invoke(this,
							Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject,
								false),
							(long)rId);
						return;
					}

					var jsonObj = JObject.Parse(actionResult.DataRead);
					// Only an "ok" status merges the "info" object; the status flag is still
					// passed to GetActionStatus for the received event.
					var status = jsonObj.Value<string>("status").Trim().ToLower() == "ok";

					if (status)
					{
						Update(jsonObj.Value<JObject>("info"));
					}

					Utilities.Utilities.LogEntitySuccessfulNetworkOperation(GetType());
					OnAccountDetailsReceived?.Invoke(this,
						Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject,
							status),
						(long)rId);
				}
				catch (Exception e)
				{
					// Parse errors, a reply without a status field, and failures inside Update all
					// end up here and are reported as Failed.
					Utilities.Utilities.LogEntityFailedNetworkOperation(GetType(), e);
					OnAccountDetailsReceived?.Invoke(this,
						RemoteActionStatus.Failed,
						(long)rId);
				}
			},
			reqId);
		}
		#endregion

		#region Static Public Methods
		public static void GetAccountDetails(IRequestIdContainer requestIdContainer)
		{
			// Assigns the shared instance on the first call, so later calls reuse and refresh the
			// same object.
			var account = AccountDetails ?? (AccountDetails = new Account(null));
			account.GetDetails(requestIdContainer);
		}
		#endregion
	}
}
