/*
 * Runs the OAuth login screen. It clears any old cookies and web data, then loads the
 * authorization page in a JavaScript-enabled WebView whose custom client reports the token. When a
 * token arrives, the activity stores it, hides the reload button, enables Next and applies the
 * default layout settings. Next opens the main activity. The header text is a prompt on a first
 * login, or a random line from a string array when a token is already stored.
 */
namespace Put.Io.Client.Android.Code.Classes.UI.Activities
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.OS;
    using Dialogs;
    using global::Android.Support.V7.App;
    using Utilities;
    using System;
    using System.Threading;
    using Classes.Entities;
    using Exception = Java.Lang.Exception;
    using JavaSystem = Java.Lang.JavaSystem;
    using Random = System.Random;
    using Utility = Utilities.Utilities;
    using global::Android.Views;
    using global::Android.Graphics;
    using global::Android.Widget;
    using global::Android.Webkit;

    /// <summary>
    /// NoHistory keeps the login screen out of the back stack. The orientation and screen-size
    /// flags keep the activity alive across rotation, so the WebView's loaded page is not reloaded.
    /// </summary>
    [Activity(Label = "Login", Icon = "@drawable/IcoPutIo", Theme = "@style/themeMain", 
        NoHistory = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class Login : AppCompatActivity
    {
        private LinearLayout _layoutLoginView;
        private LinearLayout _layoutAfterlogin;
        private TextView _txtApplicationName;
        private RelativeLayout _btnRefresh;
        private WebView _wbMain;
        private Button _btnNext;
        private CustomWebViewClient _customWebViewClient;
        private ConfirmDialog _retryConfirmation;
        /// <summary>
        /// This is an implicit-grant request (response_type=token), so the token comes back on the
        /// redirect URL, where the custom WebView client picks it up.
        /// </summary>
        private const string AuthorizationPageUrl =
            "https://api.put.io/v2/oauth2/authenticate?client_id=YOUR_CLIENT_ID&response_type=token&" +
            "redirect_uri=https://put.io.android.client.redirect.url";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.LoginActivity);

            Utility.SetupAnalytics(this);

            // Sets the app-context that somehow can be utilized from anywhere within the app.
            Utility.SetContext(this);
            Utility.SetAssetManager(Assets);

            _layoutLoginView = FindViewById<LinearLayout>(Resource.Id.layout_login_view);
            _layoutAfterlogin = FindViewById<LinearLayout>(Resource.Id.layout_afterlogin);
            _txtApplicationName = FindViewById<TextView>(Resource.Id.TxtApplicationName);
            _btnRefresh = FindViewById<RelativeLayout>(Resource.Id.btn_refresh);
            _wbMain = FindViewById<WebView>(Resource.Id.wbMain);
            _btnNext = FindViewById<Button>(Resource.Id.btnNext);
            _customWebViewClient = new CustomWebViewClient();
            // An existing dialog fragment is looked up by tag first, so after a recreation the
            // handler below is attached to the live dialog instead of to an unshown new one.
            _retryConfirmation = SupportFragmentManager.FindFragmentByTag("ConfirmReloadLoginPage")
                                     as ConfirmDialog ?? new ConfirmDialog();
            Utility.SetDefaultFont(_txtApplicationName);
            Utility.SetDefaultFont(_layoutLoginView);
            _customWebViewClient.OnPageLoaded += CustomWebViewClient_OnPageLoaded;
            _customWebViewClient.OnOAuthTokenReceived += CustomWebViewClient_OnOAuthTokenReceived;
            _btnNext.Click += BtnNext_Click;
            _retryConfirmation.OnOptionSelected += RetryConfirmation_OnOptionSelected;
            _btnRefresh.Click += BtnRefresh_OnClick;

            if (Utility.GetUserToken(null) == null)
            {
                // OAuth-Token not found. We have to ask the user to login.
                _txtApplicationName.Text = "First things first...";
            }
            else
            {
                var loginTextsCollection = Resources.GetStringArray(Resource.Array.LoginTextsCollection);
                var random = new Random();
                // Next() is never negative, so the modulo gives an index from 0 to Length-1. For
                // example, with 5 texts and Next() = 12, the index is 2. The array must not be
                // empty, because a zero length makes the modulo throw.
                _txtApplicationName.Text = loginTextsCollection[random.Next() % loginTextsCollection.Length];
            }

            try
            {
                // Before Lollipop, CookieSyncManager must exist before CookieManager is used.
                // Clearing cookies prevents an earlier put.io session from being reused silently,
                // and any failure here is ignored.
                if ((int)global::Android.OS.Build.VERSION.SdkInt < (int)BuildVersionCodes.Lollipop)
                {
                    CookieSyncManager.CreateInstance(this);
                }
                var myCookieManager = CookieManager.Instance;
                myCookieManager.RemoveAllCookie();
            }
            catch { }

            _wbMain.Settings.JavaScriptEnabled = true;
            _wbMain.Settings.SetRenderPriority(WebSettings.RenderPriority.High);

            // The history, cache and saved form data are cleared as well, so that no earlier login
            // page or typed credentials show up.
            _wbMain.ClearHistory();
            _wbMain.ClearCache(true);
            _wbMain.ClearFormData();

            // Hardware layering is used from KitKat on, with software rendering on older versions.
            _wbMain.SetLayerType((int)global::Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.Kitkat 
                ? LayerType.Hardware : LayerType.Software, null);
            _wbMain.SetWebViewClient(_customWebViewClient);
            _wbMain.LoadUrl(AuthorizationPageUrl);

            // Registering button, so that it can respond to other contextual options
            // like read out the screen contents (useful for visually impaired).
            InteractibleViewIdentifierHelper.Instance
                .Register(_btnRefresh, "Reload Login Page");
        }

        protected override void OnPause()
        {
            base.OnPause();
            OverridePendingTransition(Resource.Animation.LoadViewAnimation,
                Resource.Animation.FadeOutAnimation);
        }

        private void CustomWebViewClient_OnPageLoaded(object sender, bool status)
        {
        }

        private void CustomWebViewClient_OnOAuthTokenReceived(object sender, string oauthToken)
        {
            // The token is stored before the UI changes, so the main activity that Next opens can
            // read it.
            Utility.SetUserToken(ApplicationContext, oauthToken);
            _btnRefresh.Visibility = ViewStates.Gone;
            _btnNext.Enabled = true;
            _txtApplicationName.Text = "Alrighty, then!";
            // The after-login panel is stretched to fill its parent in both directions. New
            // parameters are created if it has none.
            var layoutParams = _layoutAfterlogin.LayoutParameters;
            if (layoutParams == null)
            {
                layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent);
            }
            layoutParams.Height = ViewGroup.LayoutParams.MatchParent;
            layoutParams.Width = ViewGroup.LayoutParams.MatchParent;
            _layoutAfterlogin.LayoutParameters = layoutParams;

            SetDefaultLayout();
        }

        private void SetDefaultLayout()
        {
            try
            {
                var settings = ApplicationSettings.GetInstance();
                // The tablet flag is saved into the application settings, and the app-lifetime
                // values are then initialised from them. Any error is swallowed, so a failure here
                // does not block the login.
                settings.UseTabletLayout = Utility.IsTablet(this);
                settings.Update();

                AppLifetimeStaticValues.GetInstance().Init();
            }
            catch {}
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // Twice clicking "Next" button is causing double the workload.

            _btnNext.Enabled = false;
            ThreadPool.QueueUserWorkItem(rId =>
            {
                StartActivity(new Intent(Application.Context, typeof(MainActivity)));
            });
        }

        private void BtnRefresh_OnClick(object sender, EventArgs eventArgs)
        {
            _wbMain.LoadUrl(AuthorizationPageUrl);
        }

        /// <summary>
        /// The dialog is dismissed first. The second button reloads the authorization page. The
        /// first button or back ends the whole process with exit code 0, and any other result does
        /// nothing.
        /// </summary>
        private void RetryConfirmation_OnOptionSelected(object sender,
            ConfirmDialog.DialogResult selectedOption)
        {
            _retryConfirmation.Dismiss();
            switch (selectedOption)
            {
                case ConfirmDialog.DialogResult.Button2:
                    _wbMain.LoadUrl(AuthorizationPageUrl);
                    break;
                case ConfirmDialog.DialogResult.Button1:
                case ConfirmDialog.DialogResult.BackButton:
                    JavaSystem.Exit(0);
                    break;
                default:
                    break;
            }
        }
    }
}
