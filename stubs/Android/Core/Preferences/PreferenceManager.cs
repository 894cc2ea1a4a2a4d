// Stands in for Mono.Android's Android.Preferences.PreferenceManager.
using Android.Content;

namespace Android.Preferences
{
    /// <summary>
    /// Access to the app's default preferences.
    /// </summary>
    public sealed class PreferenceManager : Java.Lang.Object
    {
        private PreferenceManager()
        {
        }

        /// <summary>
        /// The default preferences of the context's package (PACKAGE_preferences.xml).
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return StandInSharedPreferences.Get((context?.PackageName ?? Android.OS.StandInDevice.PackageName) + "_preferences");
        }
    }
}
