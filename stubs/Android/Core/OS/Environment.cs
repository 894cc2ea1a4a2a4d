// Stands in for Mono.Android's Android.OS.Environment: storage paths mapped into the device folder.
using System.IO;

namespace Android.OS
{
    /// <summary>
    /// The device's storage locations.
    /// </summary>
    public static class Environment
    {
        /// <summary>
        /// The standard downloads folder name.
        /// </summary>
        public static string DirectoryDownloads => "Download";

        /// <summary>
        /// Storage state: mounted for reading and writing.
        /// </summary>
        public static string MediaMounted => "mounted";

        /// <summary>
        /// Storage state: mounted read-only.
        /// </summary>
        public static string MediaMountedReadOnly => "mounted_ro";

        /// <summary>
        /// The primary external storage folder.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(StandInDevice.ExternalStorage);

        /// <summary>
        /// A standard public folder (e.g. Download) on external storage.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            string path = Path.Combine(StandInDevice.ExternalStorage, type ?? string.Empty);
            StandInDevice.Folder(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// The state of the storage holding a path: mounted inside the device folder, unknown elsewhere.
        /// </summary>
        public static string GetExternalStorageState(Java.IO.File path)
        {
            string full = Path.GetFullPath(path.AbsolutePath);
            string root = StandInDevice.Root;
            return full == root || full.StartsWith(root + "/", System.StringComparison.Ordinal) ? MediaMounted : "unknown";
        }
    }
}
