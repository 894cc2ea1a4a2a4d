using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    /// <summary>
    /// Cache for sbuitles
    /// </summary>
    internal class SubtitleCache
    {
        /// <summary>
        /// Singleton backing store
        /// </summary>
        private static SubtitleCache _instance;

        /// <summary>
        /// Actual instance of the cache
        /// </summary>
        private readonly ConcurrentDictionary<string, Subtitle> _protectedSubtitleCache;

        /// <summary>
        /// Private constructor
        /// </summary>
        private SubtitleCache()
        {
            _protectedSubtitleCache = new ConcurrentDictionary<string, Subtitle>();
        }

        /// <summary>
        /// Add or update the subtitle in cache
        /// </summary>
        /// <param name="subtitle"></param>
        /// <returns></returns>
        public Subtitle Record(Subtitle subtitle)
        {
            // A subtitle with a null Key is stored under the empty string, so all keyless
            // subtitles share one entry.
            string id = subtitle.Key ?? "";

            if (_protectedSubtitleCache.ContainsKey(id))
            {
                // An existing entry is updated in place, and the passed subtitle is returned
                // instead of the cached one.
                _protectedSubtitleCache[id].Update(subtitle);
            }
            else
            {
                _protectedSubtitleCache.AddOrUpdate(id, subtitle, (existingId, existing) => subtitle);
            }

            return subtitle;
        }

        /// <summary>
        /// Find a subtitle in the cache by its identifier
        /// </summary>
        /// <param name="subtitleId"></param>
        /// <returns></returns>
        public Subtitle Find(string subtitleId)
        {
            try
            {
                // A missing id throws KeyNotFoundException, which is caught so the method returns
                // null.
                return _protectedSubtitleCache[subtitleId];
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Remove the subtitle from the cache
        /// </summary>
        /// <param name="subtitleId"></param>
        public void Remove(string subtitleId)
        {
            _protectedSubtitleCache.Remove(subtitleId, out Subtitle removed);
        }

        /// <summary>
        /// Batch process a collection of json objects into cache entities
        /// </summary>
        /// <param name="jsonObjs"></param>
        /// <returns></returns>
        public List<Subtitle> GetSubtitles(JToken[] jsonObjs)
        {
            // Each token is read as a JObject before it is turned into a Subtitle.
            var subtitleObjs = jsonObjs.Select(i => new Subtitle(i.Value<JObject>())).ToList();

            foreach(var subtitle in subtitleObjs)
            {
                // Every parsed subtitle is recorded; the returned list holds the new objects, not
                // any cached ones updated by Record.
                Record(subtitle);
            }

            return subtitleObjs;
        }

        /// <summary>
        /// Batch process a collection of json objects into cache entities
        /// </summary>
        /// <param name="jsonObjs"></param>
        /// <returns></returns>
        public List<Subtitle> GetSubtitles(JObject[] jsonObjs)
        {
            var subtitleObjs = jsonObjs.Select(i => new Subtitle(i)).ToList();

            foreach (var subtitle in subtitleObjs)
            {
                Record(subtitle);
            }

            return subtitleObjs;
        }

        /// <summary>
        /// Process a single json object into a subtitle entity
        /// </summary>
        /// <param name="jsonObj"></param>
        /// <returns></returns>
        public Subtitle GetSubtitle(JObject jsonObj)
        {
            var subtitle = new Subtitle(jsonObj);

            Record(subtitle);

            return subtitle;
        }

        /// <summary>
        /// Accessor for the singleton instance of the subtitle cache
        /// </summary>
        /// <returns></returns>
        public static SubtitleCache GetInstance()
        {
            // Lazy creation without a lock; concurrent first calls may create separate instances.
            return _instance ?? (_instance = new SubtitleCache());
        }
    }
}
