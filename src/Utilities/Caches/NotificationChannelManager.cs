/*
 * Creates Android notification channels on demand and returns their ids for building
 * notifications. NotificationChannelDetails holds a channel's id, name and importance and builds
 * its NotificationChannel object once. NotificationChannelManager, a lazily created single
 * instance, registers that object with the system NotificationManager the first time a details
 * instance is passed in, and afterwards only returns its id.
 */
using Android.App;
using Android.OS;
using System.Collections.Generic;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches {
	internal class NotificationChannelDetails {
		#region Systems

		private readonly string _channelId;
		private readonly string _channelName;
		private readonly NotificationImportance _importance;
		private NotificationChannel _notificationChannel;

		public NotificationChannelDetails(string channelId, string channelName, NotificationImportance importance) {
			_channelId = channelId;
			_channelName = channelName;
			_importance = importance;
		}

		#endregion

		#region Methods

		public string GetChannelId() {
			return _channelId;
		}

		public string GetChannelName() {
			return _channelName;
		}

		public NotificationImportance GetImportance() {
			return _importance;
		}

		public override int GetHashCode() {
			return _channelId.GetHashCode();
		}

		public NotificationChannel GetNotificationChannel() {
			// The channel object is built on the first call and reused, so the manager stores and
			// registers the same object.
			return _notificationChannel ?? (_notificationChannel = new NotificationChannel(_channelId, _channelName, _importance));
		}

		#endregion
	}

	internal class NotificationChannelManager {
		private static NotificationChannelManager _instance;

		public static NotificationChannelManager Instance => _instance ?? (_instance = new NotificationChannelManager());

		/// <summary>
		/// Holds the details already registered, so CreateNotificationChannel runs once per details
		/// key.
		/// </summary>
		private readonly Dictionary<NotificationChannelDetails, NotificationChannel> _channels;

		private NotificationChannelManager() {
			_channels = new Dictionary<NotificationChannelDetails, NotificationChannel>();
		}

		/// <summary>
		/// Gets the notification channel associated with the channel details.
		/// </summary>
		/// <returns>May return null when the SDK is below API 26</returns>
		public string GetNotificationChannel(NotificationChannelDetails channelDetails) {
			// Channels were introduced in later API levels.
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
				return null;

			// Check if it already exists.
			if (_channels.ContainsKey(channelDetails))
				return channelDetails.GetChannelId();

			NotificationChannel createdChannel = channelDetails.GetNotificationChannel();

			// The details are stored before registration, so a later call with the same details
			// returns at the ContainsKey check.
			_channels.Add(channelDetails, createdChannel);
			NotificationManager notificationManager = GetNotificationManager();
			notificationManager.CreateNotificationChannel(createdChannel);
			return channelDetails.GetChannelId();
		}

		/// <summary>
		/// A shortcut method to getting the notification manager.
		/// </summary>
		public NotificationManager GetNotificationManager() {
			// The as cast yields null if the returned service is not a NotificationManager.
			return Utilities.GetContext().GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;
		}
	}
}
