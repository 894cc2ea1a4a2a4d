/*
 * Mirrors lists of shared files and shared links in two concurrent dictionaries keyed by Id, with
 * a missing Id stored under long.MaxValue. RecordSharedFiles and RecordSharedLinks reconcile a
 * fresh list against the cache: unseen items are added, cached items absent from the list are
 * dropped, and cached items present in the list take the new values while the incoming duplicate
 * is disposed. Each loaded flag turns true after the first reconcile of its kind, and
 * AddFileAsShared adjusts a single entry locally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches {
	public class SharedFileCache {
		#region Systems

		private readonly ConcurrentDictionary<long, SharedFile> _sharedFiles;
		private readonly ConcurrentDictionary<long, SharedLink> _sharedLinks;
		private static SharedFileCache _instance;

		private SharedFileCache() {
			HasSharedFileLoaded = false;
			HasSharedLinksLoaded = false;
			_sharedFiles = new ConcurrentDictionary<long, SharedFile>();
			_sharedLinks = new ConcurrentDictionary<long, SharedLink>();
		}

		#endregion

		#region Properties

		public bool HasSharedFileLoaded { get; private set; }
		public bool HasSharedLinksLoaded { get; private set; }

		public int AvailableSharedFileCount => _sharedFiles.Count;
		public int AvailableSharedLinkCount => _sharedLinks.Count;
		public List<SharedFile> AvailableSharedFiles => _sharedFiles.Select(i => i.Value).ToList();
		public List<SharedLink> AvailableSharedLinks => _sharedLinks.Select(i => i.Value).ToList();

		#endregion

		#region Methods

		#region Static Get Instance

		public static SharedFileCache GetInstance() {
			return _instance ?? (_instance = new SharedFileCache());
		}

		#endregion

		public void RecordSharedFiles(List<SharedFile> sharedFiles) {
			// All three queries are lazy and run inside their foreach loops, so each one sees the
			// dictionary as changed by the loops before it.
			IEnumerable<SharedFile> noLongerAvailableItemsToAdd = sharedFiles.Where(i => !_sharedFiles.ContainsKey(i.Id ?? long.MaxValue));
			IEnumerable<KeyValuePair<long, SharedFile>> availableItemsToRemove = _sharedFiles.Where(i => sharedFiles.Any(ii => ii.Id == i.Key) == false);
			// Example: if id 7 is cached as object A and the list carries a new object B with id
			// 7, B is picked; if the list carried A itself, it would be skipped.
			IEnumerable<SharedFile> itemsToUpdate = sharedFiles.Where(i => _sharedFiles.TryGetValue(i.Id ?? long.MaxValue, out SharedFile cached) && !ReferenceEquals(cached, i));

			// Items added here are also present when itemsToUpdate runs, so it skips items whose
			// cached instance is the item itself.
			foreach (SharedFile file in noLongerAvailableItemsToAdd)
				_sharedFiles.AddOrUpdate(file.Id ?? long.MaxValue, file, (l, sharedFile) => file);

			// Items just added appear in the list, so this pass leaves them alone.
			foreach (KeyValuePair<long, SharedFile> pair in availableItemsToRemove)
				_sharedFiles.TryRemove(pair.Key, out SharedFile _);

			foreach (SharedFile sharedFile in itemsToUpdate) {
				// The cached object keeps its identity and copies B's values, so references held
				// elsewhere see the new data; B is disposed afterwards.
				_sharedFiles[sharedFile.Id ?? long.MaxValue].Update(sharedFile);
				sharedFile.Dispose();
			}

			HasSharedFileLoaded = true;
			// Forces a garbage collection after the disposals.
			GC.Collect();
		}

		public void RecordSharedLinks(List<SharedLink> sharedLinks) {
			// This is the same reconcile as RecordSharedFiles, applied to links.
			IEnumerable<SharedLink> noLongerAvailableItemsToAdd = sharedLinks.Where(i => !_sharedLinks.ContainsKey(i.Id ?? long.MaxValue));
			IEnumerable<KeyValuePair<long, SharedLink>> availableItemsToRemove = _sharedLinks.Where(i => sharedLinks.Any(ii => ii.Id == i.Key) == false);
			IEnumerable<SharedLink> itemsToUpdate = sharedLinks.Where(i => _sharedLinks.TryGetValue(i.Id ?? long.MaxValue, out SharedLink cached) && !ReferenceEquals(cached, i));

			foreach (SharedLink link in noLongerAvailableItemsToAdd)
				_sharedLinks.AddOrUpdate(link.Id ?? long.MaxValue, link, (l, sharedLink) => link);

			foreach (KeyValuePair<long, SharedLink> pair in availableItemsToRemove)
				_sharedLinks.TryRemove(pair.Key, out SharedLink _);

			foreach (SharedLink sharedLink in itemsToUpdate) {
				_sharedLinks[sharedLink.Id ?? long.MaxValue].Update(sharedLink);
				sharedLink.Dispose();
			}

			HasSharedLinksLoaded = true;
			GC.Collect();
		}

		public void AddFileAsShared(File fileShared) {
			// An existing entry counts one more share and treats a null SharedWith as 0, so null
			// becomes 1 and 2 becomes 3; otherwise a new entry is built from the File.
			if (_sharedFiles.TryGetValue(fileShared.Id ?? long.MaxValue, out SharedFile sharedFile))
				sharedFile.SharedWith = (sharedFile.SharedWith ?? 0) + 1;
			else {
				SharedFile tmpSharedFile = SharedFile.FromFile(fileShared);
				_sharedFiles.AddOrUpdate(fileShared.Id ?? long.MaxValue, tmpSharedFile, (l, file) => tmpSharedFile);
			}
		}

		public SharedFile FindSharedFile(long id) {
			// Returns null for an unknown id instead of throwing.
			if (_sharedFiles.TryGetValue(id, out SharedFile sharedFile))
				return sharedFile;
			return null;
		}

		public SharedLink FindSharedLink(long id) {
			if (_sharedLinks.TryGetValue(id, out SharedLink sharedLink))
				return sharedLink;
			return null;
		}

		public void RemoveSharedFile(SharedFile file) {
			_sharedFiles.TryRemove(file.Id ?? long.MaxValue, out SharedFile _);
		}

		public void RemoveSharedLink(SharedLink link) {
			_sharedLinks.TryRemove(link.Id ?? long.MaxValue, out SharedLink _);
		}

		#endregion
	}
}
