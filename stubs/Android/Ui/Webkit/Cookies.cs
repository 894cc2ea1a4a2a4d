// Stand-in for Android.Webkit CookieManager and CookieSyncManager (Mono.Android): the browser's cookie store.
using Android.Content;

namespace Android.Webkit
{
    /// <summary>
    /// The browser's cookies.
    /// </summary>
    public abstract class CookieManager : Java.Lang.Object
    {
        private static readonly CookieManager _instance = new Store();

        /// <summary>The one cookie manager of the app.</summary>
        public static CookieManager Instance => _instance;

        /// <summary>Removes every cookie.</summary>
        public abstract void RemoveAllCookie();

        /// <summary>The cookie store.</summary>
        private sealed class Store : CookieManager
        {
            public override void RemoveAllCookie()
            {
            }
        }
    }

    /// <summary>
    /// Syncs cookies to storage on old Android versions.
    /// </summary>
    public sealed class CookieSyncManager : Java.Lang.Object
    {
        private static CookieSyncManager _instance;

        private CookieSyncManager()
        {
        }

        /// <summary>Creates the one sync manager, once.</summary>
        public static CookieSyncManager CreateInstance(Context context)
        {
            return _instance ??= new CookieSyncManager();
        }
    }
}
