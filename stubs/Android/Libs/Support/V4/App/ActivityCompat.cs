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
        /// Asks the user for permissions; the answer comes back through the activity's
        /// OnRequestPermissionsResult once the host delivers it.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            // The answer needs the host's UI queue, which runs the prompt; nothing is asked yet.
        }
    }
}
