/*
 * Table row mapping an image Url, its primary key, to stored bytes.
 */
using SQLite;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    internal class ImageCacheEntry
    {
        [PrimaryKey]
        public string Url { get; set; }
        public byte[] ImageData { get; set; }
    }
}
