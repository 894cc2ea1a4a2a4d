/*
 * Keeps a registry of predicates over local files, keyed by name, so callers can fetch a filter
 * with GetFilterMethod and apply it to a File. Each new instance starts with one built-in torrent
 * filter from LoadDefaults, and GetInstance creates one shared instance on first use and reuses
 * it.
 */
using Android.Net;
using Java.IO;
using System.Collections.Generic;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    public class LocalFileFilterCache
    {
        public delegate bool LocalFileFilterMethod(File file);

        private Dictionary<string, LocalFileFilterMethod> _fileFilterMethods;

        private static LocalFileFilterCache _instance;

        public LocalFileFilterCache()
        {
            _fileFilterMethods = new Dictionary<string, LocalFileFilterMethod>();
            LoadDefaults();
        }

        public void LoadDefaults()
        {
            // Matches a file only when the MIME type resolved from its file URI equals the torrent
            // type exactly.
            Record("LocalTorrentFilter", ((file) => ContentResolver.GetMimeType(Uri.FromFile(file)) == "application/x-bittorrent"));
        }

        public void Record(string filterName, LocalFileFilterMethod method)
        {
            if (_fileFilterMethods.ContainsKey(filterName))
            {
                _fileFilterMethods[filterName] = method;
            }
            else
            {
                _fileFilterMethods.Add(filterName, method);
            }
        }

        /// <summary>
        /// An unknown or null name yields null instead of an exception.
        /// </summary>
        public LocalFileFilterMethod GetFilterMethod(string methodName)
        {
            try
            {
                return _fileFilterMethods[methodName];
            }
            catch
            {
            }

            return null;
        }

        public static LocalFileFilterCache GetInstance()
        {
            return _instance ?? (_instance = new LocalFileFilterCache());
        }
    }
}
