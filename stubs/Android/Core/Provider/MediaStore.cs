// Stands in for Mono.Android's Android.Provider.MediaStore (the column names the app reads).
namespace Android.Provider
{
    /// <summary>
    /// The media provider's contract.
    /// </summary>
    public sealed class MediaStore : Java.Lang.Object
    {
        private MediaStore()
        {
        }

        /// <summary>
        /// Columns common to media tables.
        /// </summary>
        public static class MediaColumns
        {
            /// <summary>
            /// The display name of the item.
            /// </summary>
            public const string DisplayName = "_display_name";
        }
    }
}
