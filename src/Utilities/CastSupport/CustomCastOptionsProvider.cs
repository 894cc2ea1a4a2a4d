/*
 * Supplies the Cast framework with its options. These are the receiver application id from
 * resources, a media notification with rewind, play/pause, forward and stop-casting buttons, the
 * expanded controller activity, a custom image picker and automatic reconnection.
 */
using Android.Content;
using Android.Gms.Cast.Framework;
using Android.Gms.Cast.Framework.Media;
using Android.Runtime;
using Java.Lang;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Activities;
using System.Collections.Generic;

namespace Put.Io.Client.Android.Code.Classes.Utilities.CastSupport
{
    /// <summary>
    /// The fixed Java name lets the Cast framework find and create this class by name.
    /// </summary>
    [Register("putio.client.android.CustomCastOptionsProvider")]
    public class CustomCastOptionsProvider : Java.Lang.Object, IOptionsProvider
    {
        public CastOptions GetCastOptions(Context appContext)
        {
            var buttonActions = new List<string> {
                MediaIntentReceiver.ActionRewind,
                MediaIntentReceiver.ActionTogglePlayback,
                MediaIntentReceiver.ActionForward,
                MediaIntentReceiver.ActionStopCasting
            };
            // Positions in buttonActions that the compact notification shows: 1 is TogglePlayback
            // and 3 is StopCasting, so reordering the list changes which buttons appear.
            var compatButtonActionsIndices = new int[] { 1, 3 };

            var expandedControllerActivityClassName =
                Class.FromType(typeof(CustomExpandedControllerActivity)).Name;

            var notificationOptions = new NotificationOptions.Builder();

            // The same activity opens from a notification tap and serves as the expanded
            // controller.
            notificationOptions.SetTargetActivityClassName(expandedControllerActivityClassName);
            notificationOptions.SetActions(buttonActions, compatButtonActionsIndices);
            // Sets how far the rewind and forward buttons jump, taken from the app-wide static
            // values.
            notificationOptions.SetSkipStepMs(
                AppLifetimeStaticValues.GetInstance().ChromecastSkipDurationInMs);

            var mediaOptions = new CastMediaOptions.Builder();
            mediaOptions.SetNotificationOptions(notificationOptions.Build());
            mediaOptions.SetExpandedControllerActivityClassName(
                expandedControllerActivityClassName);
            mediaOptions.SetImagePicker(new CustomImagePicker());

            var builder = new CastOptions.Builder();
            builder.SetReceiverApplicationId(
                appContext.GetString(Resource.String.cast_receiver_app_id));
            builder.SetCastMediaOptions(mediaOptions.Build());
            builder.SetEnableReconnectionService(true);

            return builder.Build();
        }

        public IList<SessionProvider> GetAdditionalSessionProviders(Context appContext)
        {
            // Null adds no extra session providers.
            return null;
        }
    }
}
