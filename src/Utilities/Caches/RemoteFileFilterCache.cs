/*
 * Keeps a registry of predicates over remote File entities, keyed by name and filled only through
 * Record; unlike the local filter cache, no filters are registered at construction. GetInstance
 * creates one shared instance on first use and reuses it.
 */
using Put.Io.Client.Android.Code.Classes.Entities;
using System.Collections.Generic;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    public class RemoteFileFilterCache
    {
        public delegate bool RemoteFileFilterMethod(File file);

        private Dictionary<string, RemoteFileFilterMethod> _fileFilterMethods;

        private static RemoteFileFilterCache _instance;

        public RemoteFileFilterCache()
        {
            _fileFilterMethods = new Dictionary<string, RemoteFileFilterMethod>();
        }

        /// <summary>
        /// Registering under a name that already exists replaces the earlier predicate instead of
        /// throwing.
        /// </summary>
        public void Record(string filterName, RemoteFileFilterMethod method)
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
        /// Returns null for an unknown or null name, because the lookup exception is swallowed.
        /// </summary>
        public RemoteFileFilterMethod GetFilterMethod(string methodName)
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

        public static RemoteFileFilterCache GetInstance()
        {
            return _instance ?? (_instance = new RemoteFileFilterCache());
        }
    }
}
