using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Android.Graphics;
using Java.Net;
using SQLite;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    #region ImageCache

    /// <summary>
    /// Simple image cache to be used across all activities.
    /// This will allow us to download files just once, and then display them throughout the application
    /// </summary>
    internal class ImageCache
    {
        /// <summary>
        /// Delegate type that represents the OnImageDownloaded event
        /// </summary>
        /// <param name="imageLocation"></param>
        /// <param name="imageObj"></param>
        /// <param name="context"></param>
        public delegate void ImageDownloadedEventHandler(string imageLocation, Bitmap imageObj, object context);

        /// <summary>
        /// Event that will be fired whenever a new image is downloaded. 
        /// </summary>
        public event ImageDownloadedEventHandler OnImageDownloaded;

        #region Data Members

        /// <summary>
        /// Holder to the singleton instnace of this image cache
        /// </summary>
        private static ImageCache _instance;

        /// <summary>
        /// Hashtable to hold on to the image cache
        /// </summary>
        private readonly ConcurrentDictionary<string, Bitmap> _protectedImageCache;

        /// <summary>
        /// The file names, with extensions, of the files that live in persistant storage. These are already downloaded, and 
        /// are waiting to be loaded into memory as needed
        /// </summary>
        private readonly List<string> _imagesAvailableInCache;

        /// <summary>
        /// True when the cache has loaded what is currently in persistant storage. False otherwise
        /// </summary>
        public bool HasLoaded { get; internal set; }

        #endregion Data Members

        /// <summary>
        /// Default constructor
        /// </summary>
        private ImageCache()
        {
            _protectedImageCache = new ConcurrentDictionary<string, Bitmap>();
            _imagesAvailableInCache = new List<string>();
        }

        /// <summary>
        /// Restore the entire image cache from persistant storage
        /// </summary>
        public void Restore()
        {
            ConnectionWrapper connectionWrapper = null;

            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();

                var conn = connectionWrapper.Connection;

                conn.CreateTable<ImageCacheEntry>();

                // Restore only records which URLs have stored bytes; no bitmap is decoded here, so
                // memory stays empty until Find or DownloadImage asks for a key.
                var result = conn.Query<ImageCacheEntry>("SELECT * FROM ImageCacheEntry");

                foreach (var image in result)
                {
                    // Rows with null or empty image data are skipped, so a later lookup for that
                    // URL goes straight to the web instead of decoding nothing.
                    if (image.ImageData != null && image.ImageData.Length > 0)
                    {
                        lock (_imagesAvailableInCache) _imagesAvailableInCache.Add(image.Url);
                    }
                }

                // HasLoaded stays false if any step above throws, since the catch swallows the
                // error and skips this assignment.
                HasLoaded = true;
            }
            catch
            {
            }

            // Release runs after the try so the connection is returned whether the query succeeded
            // or failed; it is null only if GetConnection itself threw.
            connectionWrapper?.Release();
        }

        #region Mutators

        /// <summary>
        /// Add the file entity to the restricted image cache if it is not already there. If it already exists, update the file system in the restricted image cache.
        /// </summary>
        /// <param name="imageKey"></param>
        /// <param name="fileEntity"></param>
        /// <returns></returns>
        public Bitmap Record(string imageKey, Bitmap fileEntity)
        {
            // Both branches end with the key mapped to the passed bitmap; a later Record for the
            // same key replaces the earlier one.
            if (_protectedImageCache.ContainsKey(imageKey))
            {
                _protectedImageCache[imageKey] = fileEntity;
            }
            else
            {
                _protectedImageCache.AddOrUpdate(imageKey, fileEntity, (key, oldValue) => fileEntity);
            }

            return fileEntity;
        }

        #endregion Mutators

        #region Accessors

        /// <summary>
        /// Returns true if the restricted image cache contains an image file entity with the passed key. False ottherwise
        /// </summary>
        /// <param name="imageKey"></param>
        /// <returns></returns>
        public bool Has(string imageKey)
        {
            return _protectedImageCache.ContainsKey(imageKey);
        }

        /// <summary>
        /// Look for an image file in the protected image cache by key. 
        /// </summary>
        /// <param name="imageKey"></param>
        /// <returns>Bitmap object for the image file if there is a cache hit, else null</returns>
        public Bitmap Find(string imageKey)
        {
            Bitmap bm = null;

            // A miss returns null at once and starts a background load, so callers must wait for
            // OnImageDownloaded to get the bitmap.
            if(_protectedImageCache.TryGetValue(imageKey, out bm))
            {
                return bm;
            }

            DownloadImage(imageKey);

            return null;
        }

        /// <summary>
        /// Download the image data from the venue (S3, etc) and store it for future use with the Image Cache
        /// </summary>
        /// <param name="imageLocation"></param>
        public void DownloadImage(string imageLocation)
        {
            if (_protectedImageCache.ContainsKey(imageLocation))
            {
                return;
            }

            Bitmap removed;

            // The key is absent at this point because of the check above, so this removal normally
            // finds nothing.
            _protectedImageCache.Remove(imageLocation, out removed);

            // Everything below runs on a thread pool thread, so OnImageDownloaded handlers are
            // invoked off the UI thread.
            ThreadPool.QueueUserWorkItem(state =>
            {
                ConnectionWrapper connectionWrapper = null;

                #region Load From DB

                try
                {
                    // The database is only queried for URLs Restore or an earlier download
                    // recorded as stored; other URLs go straight to the web.
                    bool isStored;
                    lock (_imagesAvailableInCache) isStored = _imagesAvailableInCache.Contains(imageLocation);
                    if (isStored)
                    {
                        Bitmap obj = null;

                        connectionWrapper = DatabaseConnectionManager.GetConnection();

                        var conn = connectionWrapper.Connection;

                        conn.CreateTable<ImageCacheEntry>();

                        var results = conn.Query<ImageCacheEntry>("SELECT * FROM ImageCacheEntry WHERE URL=?", imageLocation);

                        if (results.Count > 0)
                        {
                            var res = results[0];

                            if (res.ImageData != null && res.ImageData.Length > 0)
                            {
                                // The decoded bitmap is put in memory before the event fires, so
                                // handlers calling Find get a hit.
                                obj = BitmapFactory.DecodeByteArray(res.ImageData, 0, res.ImageData.Length);
                                if (obj != null) _protectedImageCache[imageLocation] = obj;
                            }
                        }

                        connectionWrapper.Release();

                        if (obj != null)
                        {
                            OnImageDownloaded?.Invoke(imageLocation, obj, null);

                            // Returning here skips the web request; when the row is missing or
                            // empty, obj stays null and the download below runs.
                            return;
                        }
                    }
                }
                catch
                {
                    connectionWrapper?.Release();

                    // A failed database read drops the URL from the stored list so later calls
                    // skip the database and fetch from the web.
                    lock (_imagesAvailableInCache) _imagesAvailableInCache.Remove(imageLocation);
                }

                #endregion Load From DB

                try
                {
                    var connection = (HttpURLConnection)new URL(imageLocation).OpenConnection();

                    // Connect and read each time out after 5000 ms; a slow server lands in the
                    // catch below and leaves no cache entry.
                    connection.ConnectTimeout = 5000;
                    connection.ReadTimeout = 5000;
                    connection.InstanceFollowRedirects = true;
                    connection.Connect();

                    byte[] dataBytes = null;

                    using (var reader = new BinaryReader(connection.InputStream))
                    {
                        dataBytes = Utilities.ReadAllBytes(reader);
                    }

                    connection.Disconnect();

                    // The raw downloaded bytes are stored in the database, not a re-encoded
                    // bitmap, so Restore and the database path decode the same data.
                    var bitmap = BitmapFactory.DecodeByteArray(dataBytes, 0, dataBytes.Length);

                    if (bitmap == null)
                    {
                        throw new IOException("Downloaded data is not a decodable image");
                    }

                    connectionWrapper = DatabaseConnectionManager.GetConnection();

                    var conn = connectionWrapper.Connection;

                    conn.InsertOrReplace(new ImageCacheEntry()
                    {
                        Url = imageLocation,
                        ImageData = dataBytes
                    });

                    conn.Commit();

                    _protectedImageCache[imageLocation] = bitmap;

                    // The URL is added to the stored list on every successful download with no
                    // duplicate check.
                    lock (_imagesAvailableInCache) _imagesAvailableInCache.Add(imageLocation);

                    connectionWrapper.Release();

                    OnImageDownloaded?.Invoke(imageLocation, bitmap, null);
                }
                catch
                {
                    connectionWrapper?.Release();

                    Bitmap removedBitmap;

                    // On any failure the key is cleared from memory, so the next Find starts a
                    // fresh download.
                    _protectedImageCache.Remove(imageLocation, out removedBitmap);
                }
            });
        }

        /// <summary>
        /// Remove all files from the protected image cache, as well as the file storage cache. This would be due to a cache invalidation.
        /// </summary>
        public void RemoveAll()
        {
            // Cleared first so callers see the cache as not loaded while entries are being
            // removed.
            HasLoaded = false;

            _protectedImageCache.Clear();

            ConnectionWrapper connectionWrapper = null;

            try
            {
                connectionWrapper = DatabaseConnectionManager.GetConnection();

                // The list of stored URLs is left as is; later loads of those URLs find no row and
                // fall back to the web.
                connectionWrapper.Connection.DeleteAll<ImageCacheEntry>();
            }
            catch
            {
            }

            connectionWrapper?.Release();
        }

        #endregion Accessors

        /// <summary>
        /// Static retrieval method for the singleton implementation of this image cache
        /// </summary>
        /// <returns></returns>
        public static ImageCache GetInstance()
        {
            // Lazy creation without a lock; two threads calling this at the same time may each
            // create an instance.
            return _instance ?? (_instance = new ImageCache());
        }
    }

    #endregion ImageCachee
}
