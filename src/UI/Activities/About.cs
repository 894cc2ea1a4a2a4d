/*
 * Shows a static about screen without a title bar, points the shared Utilities helpers (analytics,
 * assets, context) at this activity when it is created, and plays a slide-back animation whenever
 * the screen is paused.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;

namespace Put.Io.Client.Android.Code.Classes.UI.Activities
{
    [Activity(Label = "Client for Put.io : About Page", MainLauncher = false, Icon = "@drawable/IcoPutIo", Theme = "@style/themeMain")]
    public class About : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // Android only accepts window features before content is set, so this request has to
            // stay ahead of SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.layout_about);
            
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            
            Utilities.Utilities.SetupAnalytics(this);
            Utilities.Utilities.SetAssetManager(Assets);
            Utilities.Utilities.SetContext(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // The pending transition applies to the activity switch that caused the pause.
            OverridePendingTransition(Resource.Animation.linear_to_left, Resource.Animation.scale_back);
        }
    }
}
