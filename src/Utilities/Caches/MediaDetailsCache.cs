/*
 * Keeps one shared set of media details in memory, keyed by IMDb id or "Unknown", plus a count per
 * media type of the entries that hold files. Restore rebuilds the set from the SQLite tables,
 * Record merges new details in and writes changes back, and the Remove overloads drop entries from
 * memory and the database; each path raises the matching static event. Handlers attached in the
 * constructor react to file deletions and watched-status changes by detaching the affected videos
 * and counting down a type once an entry has no files left.
 */
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches {
	internal class MediaDetailsCache {
		#region Events

		public static event EventHandler<MediaDetails> OnMediaDetailAdded;
		public static event EventHandler<MediaDetails> OnMediaDetailUpdated;
		public static event EventHandler<MediaDetails> OnMediaDetailRemoved;

		#endregion

		#region Systems

		private static MediaDetailsCache _instance;

		// The key represents the IMDb Id or Unknown.
		private readonly ConcurrentDictionary<string, MediaDetails> _mediaDetailsCache;
		/// <summary>
		/// Each per-type counter is stored one below the number of counted entries: the first entry
		/// of a type is stored as 0, so two entries read 1.
		/// </summary>
		private readonly ConcurrentDictionary<string, int> _mediaDetailTypeCounts;

		#endregion

		#region Properties 
		public bool HasLoaded { get; internal set; }

		#endregion

		#region Methods

		private MediaDetailsCache() {
			_mediaDetailsCache = new ConcurrentDictionary<string, MediaDetails>();
			_mediaDetailTypeCounts = new ConcurrentDictionary<string, int>();

			// These subscriptions are made once per instance, and GetInstance creates the instance
			// on its first call.
			Directory.OnFilesDeleted += Directory_OnFilesDeleted;
			File.OnFileDeleted += File_OnFileDeleted;
			Video.OnWatchedStatusUpdated += Video_OnWatchedStatusUpdated;
		}

		/// <summary>
		/// The status argument is not read; the video's media details work out their watched state
		/// themselves.
		/// </summary>
		private void Video_OnWatchedStatusUpdated(object sender, bool status) {
			if (!(sender is Video video))
				return;

			video.MediaDetails?.UpdateWatchedStatus();
		}

		/// <summary>
		/// Only successful deletions are handled. A deleted directory detaches every Video that
		/// GetAllExistingFiles returns, and any exception is swallowed.
		/// </summary>
		private void File_OnFileDeleted(File sender, RemoteActionStatus actionStatus, long requestId) {
			if (actionStatus != RemoteActionStatus.Success)
				return;

			try {
				if (sender is Video video)
					RemoveVideos(video);
				else if (sender is Directory directory)
					RemoveVideos(directory.GetAllExistingFiles()?.OfType<Video>().ToArray() ?? new Video[0]);
			} catch { }
		}

		private void Directory_OnFilesDeleted(Directory sender, List<File> filesDeleted, RemoteActionStatus actionStatus, long requestedId) {
			if (actionStatus != RemoteActionStatus.Success)
				return;

			try {
				List<Directory> directories = filesDeleted.OfType<Directory>().ToList();
				List<Video> videos = filesDeleted.OfType<Video>().ToList();
				// Videos found in each deleted directory are gathered alongside those deleted
				// directly, then detached in one call.
				videos.AddRange(directories.Select(i => i.GetAllExistingFiles()).SelectMany(ii => ii).OfType<Video>().ToList());
				RemoveVideos(videos.ToArray());
			} catch { }
		}

		private void RemoveVideos(params Video[] videos) {
			foreach (Video video in videos) {
				video.MediaDetails?.RemoveVideo(video);

				// When a video's details are left with no files, their type is counted down; with
				// no details the key "N/A" is used, which changes nothing unless that key was
				// counted.
				if ((video.MediaDetails?.MediaFiles?.Count ?? 0) == 0)
					RemoveMediaTypeEntry(video.MediaDetails?.Type ?? "N/A");
			}
		}

		public bool Any() {
			return _mediaDetailsCache.Any();
		}

		public void Restore() {
			ConnectionWrapper connection = null;
			try {
				_mediaDetailsCache.Clear();

				connection = DatabaseConnectionManager.GetConnection();
				SQLite.SQLiteConnection sqLiteConnection = connection.Connection;
				// CreateTable makes sure both tables exist before they are queried, so a first run
				// reads empty lists.
				sqLiteConnection.CreateTable<MediaDetails>();
				sqLiteConnection.CreateTable<MediaFilesWithinMediaDetailsRecord>();

				List<MediaDetails> itemsFound = sqLiteConnection.Query<MediaDetails>("SELECT * FROM MediaDetails");
				List<MediaFilesWithinMediaDetailsRecord> mediaFilesWithinRecords = sqLiteConnection.Query<MediaFilesWithinMediaDetailsRecord>("SELECT * FROM MediaFilesWithinMediaDetailsRecord");

				foreach (MediaDetails entry in itemsFound) {
					// Each entry rebuilds its file list from the link records, so the type is
					// counted only after this call and only when files remain.
					entry.Restore(mediaFilesWithinRecords, connection);

					// Record the details into the cache.
					_mediaDetailsCache.AddOrUpdate(entry.ImdbId ?? "Unknown", entry, (key, oldValue) => entry);

					// Also record it's media details type.
					if (entry.MediaFiles?.Any() == true)
						RecordNewMediaTypeEntry(entry.Type);
				}

				// This line runs only if no exception was thrown; otherwise HasLoaded keeps its
				// old value, and the connection is released either way.
				HasLoaded = true;
			} catch { }

			connection?.Release();
		}

		public void RemoveAll() {
			HasLoaded = false;
			_mediaDetailsCache.Clear();
			_mediaDetailTypeCounts.Clear();
			ConnectionWrapper connection = null;
			try {
				connection = DatabaseConnectionManager.GetConnection();
				connection.Connection.DeleteAll<MediaFilesWithinMediaDetailsRecord>();
				connection.Connection.DeleteAll<MediaDetails>();
			} catch (Exception ex) {
				Logger.Instance.Log("An unexpected error was thrown attempting to delete all the MediaDetails, MediaFilesWithinMediaDetailsRecord entries.", ex);
			}
			connection?.Release();
		}

		public MediaDetails Record(MediaDetails item, ConnectionWrapper sentConnectionWrapper = null) {
			string itemId = item.ImdbId ?? "Unknown";
			bool wasUpdated = true;

			if (_mediaDetailsCache.ContainsKey(itemId)) {
				// Update method is used to tell if it changed.
				MediaDetails cachedItem = _mediaDetailsCache[itemId];
				// The cached instance stays in the dictionary and is returned, so callers get the
				// cached object; OnMediaDetailUpdated fires even when Update reports no change.
				wasUpdated = cachedItem.Update(item);
				item = cachedItem;

				OnMediaDetailUpdated?.Invoke(this, item);
			} else {
				// One recorded meanwhile by another scan thread is kept, with the videos added to it.
				item = _mediaDetailsCache.GetOrAdd(itemId, item);
				RecordNewMediaTypeEntry(item.Type);
				OnMediaDetailAdded?.Invoke(this, item);
			}

			// New entries leave wasUpdated true, so they are always written; existing ones are
			// written only when Update reported a change.
			if (wasUpdated)
				Utilities.AddOrUpdateDatabaseEntry(item, sentConnectionWrapper);

			return item;
		}

		public MediaDetails Find(string itemId) {
			try {
				// A missing or null key makes the indexer throw; that is caught and turned into
				// null.
				return _mediaDetailsCache[itemId];
			} catch { }

			return null;
		}

		public void Remove(IEnumerable<MediaDetails> mediaDetails) {
			foreach (MediaDetails data in mediaDetails)
				Remove(data.ImdbId ?? "Unknown");
		}

		public void Remove(MediaDetails item) {
			Remove(item.ImdbId);
		}

		public void Remove(string itemId) {
			_mediaDetailsCache.Remove(itemId ?? "Unknown", out MediaDetails mediaDetails);

			if (mediaDetails != null)
				RemoveMediaTypeEntry(mediaDetails?.Type);

			Utilities.DeleteDatabaseEntry(mediaDetails);
			OnMediaDetailRemoved?.Invoke(this, mediaDetails);
		}

		public MediaDetails[] GetAllItems() {
			return _mediaDetailsCache.Select(i => i.Value).ToArray();
		}

		public KeyValuePair<string, int>[] GetMediaCounts() {
			return _mediaDetailTypeCounts.ToArray();
		}

		private void RecordNewMediaTypeEntry(string type) {
			// Example: three new "movie" entries store 0, then 1, then 2.
			if (_mediaDetailTypeCounts.ContainsKey(type))
				_mediaDetailTypeCounts[type]++;
			else _mediaDetailTypeCounts.AddOrUpdate(type, 0, (s, i) => 0);
		}

		private void RemoveMediaTypeEntry(string type) {
			// A count of 0 means one entry remains, so the type is dropped; otherwise it is decremented.
			if (_mediaDetailTypeCounts.TryGetValue(type, out int count)) {
				if (count > 0)
					_mediaDetailTypeCounts[type] = count - 1;
				else _mediaDetailTypeCounts.TryRemove(type, out int _);
			}
		}

		public static MediaDetailsCache GetInstance() {
			return _instance ?? (_instance = new MediaDetailsCache());
		}

		#endregion
	}
}
