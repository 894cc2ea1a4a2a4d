// Working replacement of the xdm library: the settings given to DownloadManager.Initialize.
using Android.Content;

namespace xdm
{
    /// <summary>
    /// What the download manager needs from the app: a context to open files with, and who to ask for storage access.
    /// </summary>
    public class DownloadManagerConfiguration
    {
        private DownloadManagerConfiguration(Context context, StoragePermissionsHandler.ICallback storagePermissionsCallback)
        {
            Context = context;
            StoragePermissionsCallback = storagePermissionsCallback;
        }

        /// <summary>The context that opens downloaded files.</summary>
        public Context Context { get; }

        /// <summary>Asked once for each download directory before anything is written there.</summary>
        public StoragePermissionsHandler.ICallback StoragePermissionsCallback { get; }

        /// <summary>
        /// Makes a configuration from the app's context and its storage permission callback.
        /// </summary>
        public static DownloadManagerConfiguration Create(Context context, StoragePermissionsHandler.ICallback storagePermissionsCallback)
        {
            return new DownloadManagerConfiguration(context, storagePermissionsCallback);
        }
    }
}
