/*
 * Acts as the launcher splash screen and routes the user onward. On each resume, background work
 * opens the login screen if no user token is stored. Otherwise it initialises the app-lifetime
 * values and then opens the main activity. An account-details callback is also defined. It acts
 * only on request ids its container tracks, opens the main activity on success, and otherwise
 * shows a dialog whose OK button leads to login.
 */
namespace Put.Io.Client.Android.Code.Classes.UI.Activities
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.OS;
    using global::Android.Support.V7.App;
    using global::Android.Views;
    using Classes.Entities;
    using Classes.UI.Dialogs;
    using System;
    using System.Threading;

    /// <summary>
    /// MainLauncher makes this the app's entry point, and NoHistory keeps it out of the back stack
    /// once the next activity opens.
    /// </summary>
    [Activity(Label = "Client for Put.io", Icon = "@drawable/IcoPutIo",
        Theme = "@style/Themes.Splash", MainLauncher = true,
        NoHistory = true)]
    public class SplashScreen : AppCompatActivity
    {
        private InformDialog _informDialog;
        private Utilities.RequestIdListContainer _requestIdContainer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //Styling the Window similar to the other custom activities.
            RequestWindowFeature(WindowFeatures.NoTitle);
            // This flag lets the window draw behind the system bars, matching the app's other
            // custom activities.
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            Utilities.Utilities.SetupAnalytics(this);
            Utilities.Utilities.SetAssetManager(Assets);

            // Sets the app-context that somehow can be utilized from anywhere within the app.
            Utilities.Utilities.SetContext(this);

            _informDialog = new InformDialog();

            // The container records request ids, so account callbacks that do not belong to this
            // screen can be ignored.
            _requestIdContainer = new Utilities.RequestIdListContainer();

            _informDialog.OnOkButtonPressed += InformDialog_OnOkButtonPressed;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The token check and initialisation run on a thread-pool thread rather than the UI
            // thread. Since this runs in OnResume, returning to the splash screen repeats the
            // routing.
            ThreadPool.QueueUserWorkItem(rId =>
            {
                OverridePendingTransition(Resource.Animation.LoadViewAnimation,
                    Resource.Animation.FadeOutAnimation);

                // if userToken is null then login
                if (Utilities.Utilities.GetUserToken(ApplicationContext) == null)
                {
                    StartActivity(new Intent(Application.Context, typeof(Login)));
                    return;
                }

                // Inits the app-life-time-values like from the user-settings.
                AppLifetimeStaticValues.GetInstance().Init();

                // The main activity is started from a separate work item queued after Init has
                // returned, so it opens with the lifetime values already loaded.
                ThreadPool.QueueUserWorkItem(status =>
                {
                    StartActivity(new Intent(Application.Context, typeof(MainActivity)));
                });
            });
        }

        protected override void OnPause()
        {
            base.OnPause();

            OverridePendingTransition(Resource.Animation.LoadViewAnimation,
                Resource.Animation.FadeOutAnimation);
        }

        private void Account_OnAccountDetailsReceived(Account sender,
            Utilities.RemoteActionStatus actionStatus, long requestId)
        {
            // Processing continues only when RemoveIfExists returns true for the id. Each tracked
            // request is therefore handled once, and unknown or repeated ids are dropped.
            if (!_requestIdContainer.RemoveIfExists(requestId)) return;
            if (actionStatus == Utilities.RemoteActionStatus.Success)
            {
                ThreadPool.QueueUserWorkItem(rId =>
                {
                    StartActivity(new Intent(Application.Context, typeof(MainActivity)));
                });
            }
            else
            {
                // Any status other than Success is treated as lost authorization. The user is sent
                // back to login through the dialog's OK button.
                _informDialog.SetMessage("Looks like the app lacks the permission to access Put.io. " +
                                         "You will have to login again");
                _informDialog.Show(SupportFragmentManager, "ShowLackOfPermissionInfoDialog");
            }
        }

        private void InformDialog_OnOkButtonPressed(object sender, EventArgs e)
        {
            StartActivity(new Intent(Application.Context, typeof(Login)));
        }
    }
}
