// Stand-in device settings: the device folder (STANDIN_DEVICE), the package identity and the SDK level.
using System;
using System.IO;

namespace Android.OS
{
    /// <summary>
    /// Where the stand-in device keeps its storage, and what it reports about itself.
    /// </summary>
    internal static class StandInDevice
    {
        /// <summary>
        /// The package name of the app (the manifest's package).
        /// </summary>
        public static string PackageName { get; set; } = "putio.client.android";

        /// <summary>
        /// The app's version name.
        /// </summary>
        public static string VersionName { get; set; } = "1.0";

        /// <summary>
        /// The app's version code.
        /// </summary>
        public static int VersionCode { get; set; } = 1;

        /// <summary>
        /// The SDK level the device runs (and the app targets).
        /// </summary>
        public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;

        /// <summary>
        /// The device folder: STANDIN_DEVICE, or device/ under the working directory.
        /// </summary>
        public static string Root
        {
            get
            {
                string setting = System.Environment.GetEnvironmentVariable("STANDIN_DEVICE");
                return Path.GetFullPath(string.IsNullOrWhiteSpace(setting) ? "device" : setting);
            }
        }

        /// <summary>
        /// The primary external storage (/storage/emulated/0 on a phone).
        /// </summary>
        public static string ExternalStorage => Folder(Path.Combine(Root, "storage", "emulated", "0"));

        /// <summary>
        /// The removable storage (an SD card): in the phone only while this folder exists in the device folder.
        /// </summary>
        public static string RemovableStorage => Path.Combine(Root, "storage", "1A2B-3C4D");

        /// <summary>
        /// The app's private data folder (/data/data/package).
        /// </summary>
        public static string DataDir => Folder(Path.Combine(Root, "data", "data", PackageName));

        /// <summary>
        /// The app's cache folder.
        /// </summary>
        public static string CacheDir => Folder(Path.Combine(DataDir, "cache"));

        /// <summary>
        /// Creates the folder when missing and returns it.
        /// </summary>
        public static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
