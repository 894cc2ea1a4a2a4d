/*
 * Customizes the Cast SDK's full-screen expanded controller. On each resume it applies the app's
 * default font to the controller layout and binds the second and third button slots to rewind and
 * fast-forward by the app-wide Chromecast skip duration. The options menu adds a media-route
 * (cast) button that uses the app's own route dialog factory and an icon tinted to the app's
 * colour. On pause it sets the activity's exit transition animations.
 */
namespace Put.Io.Client.Android.Code.Classes.UI.Activities
{
    using Entities;
    using global::Android.App;
    using global::Android.Content.PM;
    using global::Android.Gms.Cast.Framework;
    using global::Android.Gms.Cast.Framework.Media.Widget;
    using global::Android.Graphics;
    using global::Android.Graphics.Drawables;
    using global::Android.OS;
    using global::Android.Support.V4.Graphics.Drawable;
    using global::Android.Support.V7.App;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;
    using Java.Lang;
    using Utilities;

    [Activity(Label = "Client for Put.io", LaunchMode = LaunchMode.SingleTask, 
        Theme = "@style/Theme.CustomExpandedControllerStyle",
    Name = "putio.client.android.CustomExpandedControllerActivity")]
    public class CustomExpandedControllerActivity : ExpandedControllerActivity
    {
        protected override void OnResume()
        {
            base.OnResume();
            // The cast root layout may not be found. The font is then simply not applied, and the
            // button binding still proceeds.
            var parentView = FindViewById(Resource.Id.cast_controller_root_layout) as ViewGroup;
            if (parentView != null)
            {
                Utilities.SetDefaultFont(parentView);
            }

            // Binding runs on every resume, so a changed skip duration takes effect the next time
            // the controller comes to the front.
            try
            {
                // The slot indices refer to the controller's button bar counted from zero, so 1
                // and 2 are the second and third slots. The mini controller binds slots 0 and 2
                // instead.
                var backwardButton = this.GetButtonImageViewAt(1);
                var forwardButton = this.GetButtonImageViewAt(2);
                if (backwardButton != null)
                {
                    UIMediaController?.BindViewToRewind(backwardButton,
                        AppLifetimeStaticValues.GetInstance().ChromecastSkipDurationInMs);
                }

                if (forwardButton != null)
                {
                    UIMediaController?.BindViewToForward(forwardButton,
                        AppLifetimeStaticValues.GetInstance().ChromecastSkipDurationInMs);
                }
            }
            catch (Exception) { }
            catch (System.Exception) { }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.player_menu, menu);
            // CastButtonFactory wires the menu item to the cast session. The action view is then
            // cast to the support-library MediaRouteButton. If it is not that type, the menu keeps
            // the SDK's default dialog and icon.
            var mediaRouterMenuItem = CastButtonFactory.SetUpMediaRouteButton(ApplicationContext, menu, Resource.Id.media_route_menu_item);
            var mediaRouteButton = mediaRouterMenuItem.ActionView as global::Android.Support.V7.App.MediaRouteButton;
            if (mediaRouteButton == null) return true;
            mediaRouteButton.DialogFactory = new CustomMediaRouteDialogFactory();
            UpdateMediaRouteButtonStyle(mediaRouteButton, Resource.Color.GrayishWhite);
            return true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // This is called after base.OnPause so it sets the animations used for the transition
            // away from this screen.
            OverridePendingTransition(Resource.Animation.LoadControllerViewAnimation,
                Resource.Animation.HideControllerViewAnimation);
        }

        private void UpdateMediaRouteButtonStyle(global::Android.Support.V7.App.MediaRouteButton mediaRouteButton, int colorResourceId)
        {
            // The drawable is read through the custom cast dialog theme, so the icon comes from
            // that style's mediaRouteButtonStyle rather than from the activity theme.
            var wrapper = new ContextThemeWrapper(this, Resource.Style.CustomCastDialogStyle);
            var typedArray = wrapper.ObtainStyledAttributes(null, Resource.Styleable.MediaRouteButton,
                Resource.Attribute.mediaRouteButtonStyle, 0);
            var remoteIndicatorDrawable = typedArray.GetDrawable(Resource.Styleable.MediaRouteButton_externalRouteEnabledDrawable);
            Color mediaRouteButtonColor = VersionIndependantUtils.GetColor(this, colorResourceId);
            // The drawable and colour are taken out before Recycle, because the TypedArray must
            // not be read after it is recycled.
            typedArray.Recycle();

            if ((int)global::Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
            {
                DrawableCompat.SetTint(remoteIndicatorDrawable, mediaRouteButtonColor);
            }
            else
            {
                // Mutate gives this drawable its own state, so the SrcIn filter recolours only
                // this button's icon and not other users of the same resource.
                remoteIndicatorDrawable.Mutate().SetColorFilter(mediaRouteButtonColor,
                    PorterDuff.Mode.SrcIn);
            }

            mediaRouteButton.SetRemoteIndicatorDrawable(remoteIndicatorDrawable);
        }
    }
}
