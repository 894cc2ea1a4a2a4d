// Stands in for the Support V4 ActivityCompat helper.
using Android.Support.V4.Content;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Version-independent helpers for activities.
    /// </summary>
    public class ActivityCompat : ContextCompat
    {
        /// <summary>
        /// Asks the user for permissions; the stand-in device grants them all, and the answer comes back
        /// through the activity's OnRequestPermissionsResult on the main thread.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Android.App.Host.RequestPermissions(activity, permissions, requestCode);
        }
    }
}
