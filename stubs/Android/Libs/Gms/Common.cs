// Stands in for Play Services' common classes (Android.Gms.Common, .Apis, .Images).
using Android.Content;

namespace Android.Gms.Common
{
    /// <summary>
    /// The outcome codes of connecting to Play Services.
    /// </summary>
    public sealed class ConnectionResult : Java.Lang.Object
    {
        /// <summary>Play Services are present and usable.</summary>
        public const int Success = 0;

        private ConnectionResult()
        {
        }
    }

    /// <summary>
    /// Tells whether Play Services can be used.
    /// </summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        /// <summary>The single instance.</summary>
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Returns whether Play Services are usable (a <see cref="ConnectionResult"/> code);
        /// the stand-in device has them, with no cast device around.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }
    }
}

namespace Android.Gms.Common.Apis
{
    /// <summary>
    /// The result of an asynchronous Play Services call.
    /// </summary>
    public abstract class PendingResult : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Common.Images
{
    /// <summary>
    /// An image on the web, given by its URL.
    /// </summary>
    public sealed class WebImage : Java.Lang.Object
    {
        /// <summary>Creates the image at <paramref name="url"/>.</summary>
        public WebImage(Android.Net.Uri url)
        {
            Url = url;
        }

        internal Android.Net.Uri Url { get; }
    }
}
