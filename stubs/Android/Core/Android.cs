// Stands in for Mono.Android's root Android namespace: the Manifest and framework Resource constants.
namespace Android
{
    /// <summary>
    /// Names from the Android manifest schema.
    /// </summary>
    public static class Manifest
    {
        /// <summary>
        /// Permission names.
        /// </summary>
        public static class Permission
        {
            /// <summary>
            /// Permission to write to external storage.
            /// </summary>
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>
    /// The framework's own resource ids (android.R).
    /// </summary>
    public static class Resource
    {
        /// <summary>
        /// Framework view ids.
        /// </summary>
        public static class Id
        {
            /// <summary>
            /// The id of the content frame of a window (android.R.id.content).
            /// </summary>
            public const int Content = 16908290;
        }
    }
}
