// Stands in for Mono.Android's Android.OS.Storage StorageManager and StorageVolume.
using Android.Content;

namespace Android.OS.Storage
{
    /// <summary>
    /// The storage service.
    /// </summary>
    public class StorageManager : Java.Lang.Object
    {
        internal StorageManager()
        {
        }

        /// <summary>
        /// The volume holding a path (one plain volume for the primary storage and the SD card alike).
        /// </summary>
        public StorageVolume GetStorageVolume(Java.IO.File file)
        {
            return new StorageVolume();
        }
    }

    /// <summary>
    /// A storage volume.
    /// </summary>
    public sealed class StorageVolume : Java.Lang.Object, IParcelable
    {
        internal StorageVolume()
        {
        }

        /// <summary>
        /// An intent asking the user for access to a folder of the volume.
        /// </summary>
        public Intent CreateAccessIntent(string directoryName)
        {
            Intent intent = new Intent("android.os.storage.action.OPEN_EXTERNAL_DIRECTORY");
            if (directoryName != null)
            {
                intent.PutExtra("android.os.storage.extra.DIRECTORY_NAME", directoryName);
            }

            return intent;
        }

        /// <summary>
        /// An intent asking the user to pick a folder tree of the volume.
        /// </summary>
        public Intent CreateOpenDocumentTreeIntent()
        {
            return new Intent("android.intent.action.OPEN_DOCUMENT_TREE");
        }
    }
}
