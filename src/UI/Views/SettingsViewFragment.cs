/*
 * Builds the settings screen, which shows the signed-in account's details and a set of switches,
 * spinners and buttons whose values live in the shared ApplicationSettings singleton. Every
 * control handler writes its new value into that singleton and calls Update right away.
 * OnCreateView inflates the layout, finds the views, attaches the handlers, restores or creates
 * the dialogs, subscribes to the image-cache and account events, shows placeholders and asks for
 * account details. OnResume and OnMovedIntoFragment call UpdateDetails, which detaches the
 * handlers, copies the stored settings into the controls and then attaches the handlers again, so
 * filling the controls does not write settings back. Account replies come in through an event, are
 * matched against this fragment's request id and are applied on the UI thread.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Net.ArcanaStudio.ColorPicker;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Java.IO;
using Account = Put.Io.Client.Android.Code.Classes.Entities.Account;
using Activity = Android.App.Activity;
using ApplicationSettings = Put.Io.Client.Android.Code.Classes.Entities.ApplicationSettings;
using AppLifetimeStaticValues = Put.Io.Client.Android.Code.Classes.Entities.AppLifetimeStaticValues;
using Directory = Put.Io.Client.Android.Code.Classes.Entities.Directory;
using File = Java.IO.File;
using Exception = System.Exception;
using View = Android.Views.View;
using JustificationMode = Android.Text.JustificationMode;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    /// <summary>
    /// Gives the managed class a fixed Java class name, so the Android runtime refers to this
    /// fragment by that name rather than by a generated one.
    /// </summary>
    [global::Android.Runtime.RegisterAttribute ("putio.client.android.code.fragments.SettingsViewFragment")]
	public class SettingsViewFragment : ControlledViewFragment, IColorPickerDialogListener
    {
        /// <summary>
        /// The inflated root returned from OnCreateView; InitializeViews also applies the default
        /// font to this whole tree.
        /// </summary>
        private View _mainView;
        /// <summary>
        /// Passed to every Account.GetAccountDetails call; Account_OnAccountDetailsReceived drops
        /// any reply whose requestId differs from this container's GetRequestId. A new container is
        /// made on each OnCreateView.
        /// </summary>
        private IRequestIdContainer _requestIdContainer;

        /// <summary>
        /// The three dialog fields are filled by GetPreviouslyCreatedDialog, which reuses an
        /// instance still held by the fragment manager under its tag before creating a new one.
        /// </summary>
        private RemoteFolderBrowserDialog _remoteFolderBrowser;
        private LocalFolderBrowserDialog _localFolderBrowser;
        private InformDialog _informDialog;

        /// <summary>
        /// Shows the avatar; it flashes while details load and the animation is cleared once an
        /// image or the placeholder is set.
        /// </summary>
        private ImageView _imgProfileImage;
        private TextView _txtAccountSummary, _txtUsername, _txtEmail;

        /// <summary>
        /// The location buttons show only the chosen folder's name; the full path or id is kept in
        /// ApplicationSettings.
        /// </summary>
        private Button _btnSetDownloadLocation, _btnSetUploadLocation, _btnShowPrivacyPolicyStatement;
        private Switch _swShowImdbInformation, _swEnableMoviesAndTvShows;

        private Button _btnChromecastSettingsFontColor, _btnChromecastSettingsBackgroundColor, _btnChromecastSettingsReset;
        private ReselectableSpinner _btnChromecastSettingsFontScale;

        /// <summary>
        /// Warning rows. The skip-duration and tablet-layout rows appear when the stored setting
        /// differs from the value in effect now, the cast row during a cast session, and the
        /// storage row when downloads target removable storage.
        /// </summary>
        private TableRow _rowChromecastSubtitleSettingsWarning, _rowRemovableStorageWarning, _rowChromecastSettingsWarning, _rowGeneralSettingsWarning;

        private Switch _swEnableLogging;
        /// <summary>
        /// Only works while logging is enabled; see BtnUploadLog_OnClick.
        /// </summary>
        private Button _btnUploadLog;

        /// <summary>
        /// Disabled whenever the movies and TV shows category is off; see
        /// SwEnableMoviesAndTvShows_OnCheckedChange and UpdateDetails.
        /// </summary>
        private ReselectableSpinner _spinnerMediaScanFrequency;
        private Button _btnMediaScanFrequencyFaq;
        /// <summary>
        /// Unlike the other switches, these five are wired to Click rather than CheckedChange, so
        /// their handlers read Checked after the tap has toggled it.
        /// </summary>
        private Switch _swResumeVideoPlayback, _swResumeAudioPlayback, _swShowExpandedControls, _swAutoPlayNextAudioFile, _swAutoPlayNextVideoFile;

        private ReselectableSpinner _spinnerSearchProvider;
        private Button _btnSearchProviderFaq;

        private Switch _swUseTabletLayout;

        private ReselectableSpinner _spinnerSkipDuration;

        /// <summary>
        /// Each tag is used both to look up an existing dialog in GetPreviouslyCreatedDialog and,
        /// for the folder browsers, to Show it, so the two uses must agree for a dialog to be found
        /// again.
        /// </summary>
        private const String TAG_ShowLoadingDialog = "SettingsView.LoadingDialog";
        private const String TAG_ShowConfirmDialog = "SettingsView.ConfirmDialog";
        private const String TAG_ShowInformDialog = "SettingsView.InformationDialog";
        private const String TAG_ShowRemoteFolderBrowser = "SettingsView.RemoteFolderBrowser";
        private const String TAG_ShowLocalFolderBrowser = "SettingsView.LocalFolderBrowser";

        /// <summary>
        /// Passed to RequestPermissions when asking for write access; OnRequestPermissionsResult
        /// acts only on results carrying this same code.
        /// </summary>
        private const int RequestCode_WriteStoragePermission = 45601;

        /// <summary>
        /// Values are cast to int and sent to the color picker as its dialog id; OnColorSelected
        /// casts them back, and None makes it return without saving.
        /// </summary>
        private enum SelectedColorDialog
        {
            None,
            ChromecastSubtitleForegroundColor,
            ChromecastSubtitleBackgroundColor
        }

        /// <summary>
        /// ArrayAdapter for plain label lists whose only change is applying the app's default font
        /// to every row it returns.
        /// </summary>
        private class StringListAdapter : ArrayAdapter<String>
        {
            public StringListAdapter(Context context, int resource, int textViewResourceId, String[] objects) : base(
                context, resource, textViewResourceId, objects)
            {
            }

            /// <summary>
            /// Applies the font to the collapsed spinner view; GetDropDownView does the same for
            /// the open list, since the two views are built separately.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = base.GetView(position, convertView, parent);
                view.SetDefaultFont();
                return view;
            }

            public override View GetDropDownView(int position, View convertView, ViewGroup parent)
            {
                View view = base.GetDropDownView(position, convertView, parent);
                view.SetDefaultFont();
                return view;
            }
        }

        /// <summary>
        /// Font scales offered in the font-scale spinner, built in InitializeViews as 5..20 divided
        /// by 10, giving 16 values 0.5, 0.6 … 2.0. A spinner position is an index into this array,
        /// so position 5 means 1.0.
        /// </summary>
        private double[] _chromecastFontScaleOptions;

        /// <summary>
        /// Obtained with an as cast, so it is null if the host activity is some other type; it is
        /// used for media scans and for the cast-session check.
        /// </summary>
        private MainActivity _mainActivity;

        /// <summary>
        /// Together with _lastImage this holds the last rounded avatar bitmap, which
        /// Account_OnAccountDetailsReceived and OnImageDownloaded reuse when showing the avatar.
        /// </summary>
        private string _lastImageUrl;
        private Bitmap _lastImage;

        /// <summary>
        /// Runs the shared app setup and cache loading before any view is built, since the views
        /// read settings and cached images.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Utilities.Utilities.SetupEverything(Activity);
            CacheUtilities.LoadupEverything();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            _mainView = inflater.Inflate(Resource.Layout.SettingsViewFragmentLayout, container, false);

            // A fresh container per view creation; replies are checked against it in
            // Account_OnAccountDetailsReceived.
            _requestIdContainer = new RequestIdContainer();
            _mainActivity = Activity as MainActivity;

            // Keeps this fragment instance across configuration changes; OnCreateView still runs
            // again and reassigns every view field and subscription.
            RetainInstance = true;

            // Views must be found before the icon font, the event subscriptions and
            // UpdateLoadingUi below, since all of them use these fields.
            InitializeViews(_mainView);
            InitializeDialogs();

            // The icon font is applied to the font-scale spinner only when it has been loaded.
            if (Utilities.Utilities.GetIconFontTypeface1() != null)
            {
                Utilities.Utilities.SetIconFontTypeface1(_btnChromecastSettingsFontScale);
            }

            // These subscriptions are to shared objects and are added on every view creation;
            // OnDestroyView removes them.
            ImageCache.GetInstance().OnImageDownloaded += OnImageDownloaded;
            Account.OnAccountDetailsReceived += Account_OnAccountDetailsReceived;

            // Placeholders and the flashing animation stay until a matching account reply arrives
            // and UpdateLoadedUi runs.
            UpdateLoadingUi();

            // The request's answer arrives asynchronously through
            // Account.OnAccountDetailsReceived, subscribed just above.
            Account.GetAccountDetails(_requestIdContainer);

            return _mainView;
        }

        /// <summary>
        /// Finds every control, attaches the handlers once, fills the spinner adapters and sets the
        /// first visibility of the warning rows. Stored values are not loaded here; UpdateDetails
        /// does that.
        /// </summary>
        private void InitializeViews(View view)
        {
            _imgProfileImage = view.FindViewById<ImageView>(Resource.Id.imgProfilePicture);

            _txtAccountSummary = view.FindViewById<TextView>(Resource.Id.txtAccountSummary);
            _txtUsername = view.FindViewById<TextView>(Resource.Id.txtUsername);
            _txtEmail = view.FindViewById<TextView>(Resource.Id.txtEmail);

            _btnSetDownloadLocation = view.FindViewById<Button>(Resource.Id.btnSetDownloadLocation);
            _btnSetUploadLocation = view.FindViewById<Button>(Resource.Id.btnSetUploadLocation);
            _btnShowPrivacyPolicyStatement = view.FindViewById<Button>(Resource.Id.btnShowPrivacyPolicyStatement);

            _swShowImdbInformation = view.FindViewById<Switch>(Resource.Id.swShowImdbInformation);
            _swEnableMoviesAndTvShows = view.FindViewById<Switch>(Resource.Id.swEnableMoviesAndTvShows);

            _btnChromecastSettingsFontColor = view.FindViewById<Button>(Resource.Id.btnChromecastSettingsFontColor);
            _btnChromecastSettingsBackgroundColor =
                view.FindViewById<Button>(Resource.Id.btnChromecastSettingsBackgroundColor);
            _btnChromecastSettingsReset = view.FindViewById<Button>(Resource.Id.btnChromecastSettingsReset);
            _btnChromecastSettingsFontScale =
                view.FindViewById<ReselectableSpinner>(Resource.Id.btnChromecastSettingsFontScale);

            _rowChromecastSubtitleSettingsWarning =
                view.FindViewById<TableRow>(Resource.Id.rowChromecastSubtitleSettingsWarning);
            _rowChromecastSettingsWarning = view.FindViewById<TableRow>(Resource.Id.rowChromecastSettingsWarning);
            _rowGeneralSettingsWarning = view.FindViewById<TableRow>(Resource.Id.rowGeneralSettingsWarning);
            _rowRemovableStorageWarning = view.FindViewById<TableRow>(Resource.Id.rowRemovableStorageWarning);

            _swEnableLogging = view.FindViewById<Switch>(Resource.Id.swEnableLogging);
            _btnUploadLog = view.FindViewById<Button>(Resource.Id.btnUploadLog);

            _spinnerMediaScanFrequency = view.FindViewById<ReselectableSpinner>(Resource.Id.spinnerMediaScanFrequency);
            _btnMediaScanFrequencyFaq = view.FindViewById<Button>(Resource.Id.btnMediaScanFrequencyFaq);

            _swResumeVideoPlayback = view.FindViewById<Switch>(Resource.Id.swResumeVideoPlayback);
            _swResumeAudioPlayback = view.FindViewById<Switch>(Resource.Id.swResumeAudioPlayback);
            _swShowExpandedControls = view.FindViewById<Switch>(Resource.Id.swShowExpandedControls);
            _swAutoPlayNextAudioFile = view.FindViewById<Switch>(Resource.Id.swAutoPlayNextAudioFile);
            _swAutoPlayNextVideoFile = view.FindViewById<Switch>(Resource.Id.swAutoPlayNextVideoFile);

            _spinnerSearchProvider = view.FindViewById<ReselectableSpinner>(Resource.Id.spinnerSearchProvider);
            _btnSearchProviderFaq = view.FindViewById<Button>(Resource.Id.btnSearchProviderFaq);

            _swUseTabletLayout = view.FindViewById<Switch>(Resource.Id.swUseTabletLayout);

            _spinnerSkipDuration = view.FindViewById<ReselectableSpinner>(Resource.Id.spinnerSkipDuration);

            // Handlers are attached once here; UpdateDetails always removes them and adds them
            // back, so each handler stays subscribed exactly once.
            AttachEventHandlers();

            // Non-view stuff.
            _chromecastFontScaleOptions =
                Enumerable.Range(5, 16).Select(i => ((double) i) / 10).ToArray();

            // Username and email are display-only fields.
            _txtUsername.Enabled = false;
            _txtEmail.Enabled = false;

            // Hidden at first; UpdateDetails shows it only while the main activity reports a cast
            // session.
            _rowChromecastSubtitleSettingsWarning.Visibility = ViewStates.Gone;

            // The stored skip-duration index is converted to milliseconds and compared with the
            // value held in AppLifetimeStaticValues; the warning shows when they differ. The same
            // test is repeated in SpinnerSkipDuration_OnOptionSelected and UpdateDetails.
            _rowChromecastSettingsWarning.Visibility =
                (AppLifetimeStaticValues.GetInstance().ChromecastSkipDurationInMs ==
                 ApplicationSettings.GetChromecastSkipDurationInMs(ApplicationSettings.GetInstance()
                     .ChromecastSkipDuration))
                    ? ViewStates.Gone
                    : ViewStates.Visible;
            // Shows the warning when the stored UseTabletLayout choice differs from what
            // ShouldUseTabletLayout returns.
            _rowGeneralSettingsWarning.Visibility =
                (Utilities.Utilities.ShouldUseTabletLayout() == ApplicationSettings.GetInstance().UseTabletLayout)
                    ? ViewStates.Gone
                    : ViewStates.Visible;

            // Labels are the numbers followed by x; a whole value like 1.0 prints as 1x. Label
            // positions line up with _chromecastFontScaleOptions indices.
            _btnChromecastSettingsFontScale.Adapter = new StringListAdapter(Context,
                Resource.Layout.custom_spinner_item,
                Resource.Id.textView2,
                _chromecastFontScaleOptions.Select(i => i + "x").ToArray());

            // The selected position itself is stored as MediaScanFrequencyValue and later cast to
            // ApplicationSettings.MediaScanFrequency, so the order of these labels is what links
            // each label to a stored value.
            _spinnerMediaScanFrequency.Adapter = new StringListAdapter(Context, Resource.Layout.custom_spinner_item,
                Resource.Id.textView2,
                new[] {
                    "Automatic - Every 5 Minutes",
                    "Automatic - Every 10 Minutes",
                    "Automatic - Every 30 Minutes",
                    "Hybrid - At App Startup & When Transfers Complete",
                    "Hybrid - Only When Transfers Complete",
                    "Completely Manual"
                });

            // Position 0 or 1 is stored directly as SearchProviderType.
            _spinnerSearchProvider.Adapter = new StringListAdapter(Context, Resource.Layout.custom_spinner_item,
                Resource.Id.textView2, new[]
                {
                    "Put.io's Search Functionality",
                    "App's Own Search Functionality"
                });

            // The position 0 to 5 is stored as ChromecastSkipDuration and turned into milliseconds
            // by GetChromecastSkipDurationInMs, so the label order matters.
            _spinnerSkipDuration.Adapter = new StringListAdapter(Context, Resource.Layout.custom_spinner_item,
                Resource.Id.textView2, new[]
                {
                    "250ms",
                    "500ms",
                    "1s",
                    "5s",
                    "10s",
                    "30s"
                });

            //
            // Fixing justification issues.
            //
            try
            {
                // Any exception from setting justification is swallowed so the rest of the view
                // still initializes; the setting only affects how the text is laid out.
                _txtAccountSummary.JustificationMode = JustificationMode.InterWord;
            }
            catch
            {
            }

            // Done last so the font also reaches everything set up above.
            _mainView.SetDefaultFont();
        }

        /// <summary>
        /// Reuses or creates the dialogs and subscribes to the folder browsers' results. Both
        /// folder browsers must exist before any location button can be pressed.
        /// </summary>
        private void InitializeDialogs()
        {
            // The casts are valid because GetPreviouslyCreatedDialog returns the matching dialog
            // type for each of these type arguments.
            _localFolderBrowser =
                (LocalFolderBrowserDialog) GetPreviouslyCreatedDialog<LocalFolderBrowserDialog>();
            _remoteFolderBrowser =
                (RemoteFolderBrowserDialog) GetPreviouslyCreatedDialog<RemoteFolderBrowserDialog>();
            _informDialog = (InformDialog) GetPreviouslyCreatedDialog<InformDialog>();

            _localFolderBrowser.OnOptionSelected += LocalFolderBrowser_OnOptionSelected;
            _remoteFolderBrowser.OnOptionSelected += RemoteFolderBrowser_OnOptionSelected;
        }

        /// <summary>
        /// Receives the local folder browser's result. The dialog is dismissed first whether or not
        /// a folder was chosen, and Cancel leaves the settings unchanged.
        /// </summary>
        private void LocalFolderBrowser_OnOptionSelected(object sender, LocalFolderBrowserDialog.DialogResult result,
            File selectedFile, object context)
        {
            _localFolderBrowser.Dismiss();

            if (result == LocalFolderBrowserDialog.DialogResult.Cancel)
            {
                return;
            }

            ApplicationSettings settings = ApplicationSettings.GetInstance();

            // The button shows only the folder name, while the full absolute path is what gets
            // stored.
            _btnSetDownloadLocation.Enabled = true;
            _btnSetDownloadLocation.Text = selectedFile.Name;

            settings.DownloadLocation = selectedFile.AbsolutePath;
            settings.Update();

            // Recomputed from the chosen path so the removable-storage warning follows the new
            // location at once.
            _rowRemovableStorageWarning.Visibility =
                (StorageUtils.IsInRemovableStorage(selectedFile.AbsolutePath))
                    ? ViewStates.Visible
                    : ViewStates.Gone;
        }

        /// <summary>
        /// Receives the remote folder browser's result. It is dismissed first, and Cancel returns
        /// without changing anything.
        /// </summary>
        private void RemoteFolderBrowser_OnOptionSelected(object sender, RemoteFolderBrowserDialog.DialogResult result,
            Directory selectedDirectory, object context)
        {
            _remoteFolderBrowser.Dismiss();

            if (result == RemoteFolderBrowserDialog.DialogResult.Cancel)
            {
                return;
            }

            ApplicationSettings settings = ApplicationSettings.GetInstance();

            _btnSetUploadLocation.Enabled = true;
            _btnSetUploadLocation.Text = selectedDirectory.FileName;

            // A directory without an Id is stored as 0 through GetValueOrDefault.
            settings.UploadLocation = selectedDirectory.Id.GetValueOrDefault();
            // Falls back to the name Your Files when the directory has no name; UpdateDetails uses
            // the same fallback for the button text.
            settings.UploadLocationName = selectedDirectory?.FileName ?? "Your Files";
            settings.Update();
        }

        /// <summary>
        /// Opens the local folder browser only once write-storage permission is held; otherwise it
        /// asks for it, and OnRequestPermissionsResult opens the browser if the user grants it.
        /// </summary>
        private void BtnSetDownloadLocation_OnClick(object sender, EventArgs eventArgs)
        {
            if (Utilities.Utilities.CheckAndGrantPermission(Context, global::Android.Manifest.Permission.WriteExternalStorage))
            {
                _localFolderBrowser.SetTitle("Select a Folder");
                _localFolderBrowser.Show(Activity.SupportFragmentManager, TAG_ShowLocalFolderBrowser);
            }
            else
            {
                RequestPermissions(new[] {global::Android.Manifest.Permission.WriteExternalStorage},
                    RequestCode_WriteStoragePermission);
            }
        }

        /// <summary>
        /// Hands the privacy policy address to whatever app handles ACTION_VIEW for it, usually a
        /// browser.
        /// </summary>
        private void BtnShowPrivacyPolicyStatement_OnClick(object sender, EventArgs e)
        {
            Intent intent = new Intent(Intent.ActionView,
                global::Android.Net.Uri.Parse("https://app-website.example/clientforputio/PrivacyPolicy.html"));
            StartActivity(intent);
        }

        /// <summary>
        /// Handles the answer to the write-storage request. The permission's index in permissions
        /// picks the matching entry in grantResults; an empty array or a denial does nothing.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == RequestCode_WriteStoragePermission)
            {
                int writeStoragePermissionIndex = Array.IndexOf(permissions,
                    global::Android.Manifest.Permission.WriteExternalStorage);

                // IndexOf returns -1 when the permission is absent, as with an interrupted request
                // that returns empty arrays, so grantResults is indexed only for a real entry.
                if (writeStoragePermissionIndex != -1) //That means, we asked for write permission.
                {
                    if (grantResults[writeStoragePermissionIndex] == Permission.Granted)
                    {
                        _localFolderBrowser.SetTitle("Select a Folder");
                        _localFolderBrowser.Show(Activity.SupportFragmentManager, TAG_ShowLocalFolderBrowser);
                    }
                }
            }
        }

        /// <summary>
        /// The remote browser needs no permission, so it opens straight away.
        /// </summary>
        private void BtnSetUploadLocation_OnClick(object sender, EventArgs eventArgs)
        {
            _remoteFolderBrowser.SetTitle("Select a Folder");
            _remoteFolderBrowser.Show(Activity.SupportFragmentManager, TAG_ShowRemoteFolderBrowser);
        }

        /// <summary>
        /// Writes the switch state and saves on every change; no comparison with the stored value
        /// is made.
        /// </summary>
        private void SwShowImdbInformation_OnCheckedChange(object sender,
            CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            ApplicationSettings.GetInstance().ShowImdbRatingInformation = _swShowImdbInformation.Checked;
            ApplicationSettings.GetInstance().Update();
        }

        /// <summary>
        /// Returns early when the stored value already matches, so repeated events don't save again
        /// or start another media scan.
        /// </summary>
        private void SwEnableMoviesAndTvShows_OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory == _swEnableMoviesAndTvShows.Checked)
            {
                return;
            }

            ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory = _swEnableMoviesAndTvShows.Checked;
            ApplicationSettings.GetInstance().Update();

            // Turning the category on starts a media scan and enables the frequency spinner;
            // turning it off only disables the spinner.
            if (ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
            {
                _mainActivity.InitiateMediaScan(null);
                _spinnerMediaScanFrequency.Enabled = true;
            }
            else
            {
                _spinnerMediaScanFrequency.Enabled = false;
            }
        }

        /// <summary>
        /// A ReselectableSpinner can report the same position again, and the early return ignores a
        /// choice that equals the stored value.
        /// </summary>
        private void SpinnerMediaScanFrequency_OnOptionSelected(object sender, int option)
        {
            if (ApplicationSettings.GetInstance().MediaScanFrequencyValue == option)
            {
                return;
            }

            ApplicationSettings.GetInstance().MediaScanFrequencyValue = option;
            ApplicationSettings.GetInstance().Update();

            // The main activity is told about the new frequency only while the category is on;
            // otherwise the value is just stored.
            if (ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
            {
                _mainActivity.InformScanFrequencyChange((ApplicationSettings.MediaScanFrequency) option);
            }
        }

        /// <summary>
        /// Saves the index without an equality check, then reruns the same skip-duration warning
        /// test used in InitializeViews.
        /// </summary>
        private void SpinnerSkipDuration_OnOptionSelected(object sender, int e)
        {
            ApplicationSettings.GetInstance().ChromecastSkipDuration = e;
            ApplicationSettings.GetInstance().Update();

            _rowChromecastSettingsWarning.Visibility =
                (AppLifetimeStaticValues.GetInstance().ChromecastSkipDurationInMs ==
                 ApplicationSettings.GetChromecastSkipDurationInMs(ApplicationSettings.GetInstance()
                     .ChromecastSkipDuration))
                    ? ViewStates.Gone
                    : ViewStates.Visible;
        }

        /// <summary>
        /// Saves only when the position differs from the stored provider.
        /// </summary>
        private void SpinnerSearchProvider_OnOptionSelected(object sender, int option)
        {
            if (ApplicationSettings.GetInstance().SearchProviderType == option)
            {
                return;
            }

            ApplicationSettings.GetInstance().SearchProviderType = option;
            ApplicationSettings.GetInstance().Update();
        }

        /// <summary>
        /// The stored ARGB int is turned into a Color to seed the picker, and the foreground dialog
        /// id routes the result back to the foreground setting.
        /// </summary>
        private void BtnChromecastSettingsFontColor_OnClick(object sender, EventArgs e)
        {
            ApplicationSettings settings = ApplicationSettings.GetInstance();

            Color color = new Color(settings.ChromecastSettingsSubtitleForegroundColor);
            ShowColorDialog((int) SelectedColorDialog.ChromecastSubtitleForegroundColor, color);
        }

        /// <summary>
        /// Same as the font color button, but with the background value and dialog id.
        /// </summary>
        private void BtnChromecastSettingsBackgroundColor_OnClick(object sender, EventArgs e)
        {
            ApplicationSettings settings = ApplicationSettings.GetInstance();

            Color color = new Color(settings.ChromecastSettingsSubtitleBackgroundColor);
            ShowColorDialog((int) SelectedColorDialog.ChromecastSubtitleBackgroundColor, color);
        }

        /// <summary>
        /// The spinner position indexes _chromecastFontScaleOptions, so position 10 stores 1.5.
        /// </summary>
        private void BtnChromecastSettingsFontScale_OnOptionSelected(object sender, int option)
        {
            ApplicationSettings.GetInstance().ChromecastSettingsSubtitleFontScale = _chromecastFontScaleOptions[option];
            ApplicationSettings.GetInstance().Update();
        }

        /// <summary>
        /// Restores white text, a black background with alpha 150 and a scale of 1, saves them,
        /// then moves the spinner to index 5, which is where 1.0 sits in
        /// _chromecastFontScaleOptions.
        /// </summary>
        private void BtnChromecastSettingsReset_OnClick(object sender, EventArgs e)
        {
            ApplicationSettings settings = ApplicationSettings.GetInstance();

            settings.ChromecastSettingsSubtitleForegroundColor = Color.White.ToArgb();
            settings.ChromecastSettingsSubtitleBackgroundColor = Color.Argb(150, 0, 0, 0);
            settings.ChromecastSettingsSubtitleFontScale = 1;

            settings.Update();

            _btnChromecastSettingsFontScale.SetSelection(Array.IndexOf(_chromecastFontScaleOptions,
                settings?.ChromecastSettingsSubtitleFontScale ?? 0.0));
            Utilities.Utilities.ShowToast(Context,
                "Chromecast subtitle settings were reset to their default values.", ToastLength.Long);
        }

        /// <summary>
        /// Saves the choice, then starts or stops the shared logger so logging takes effect without
        /// a restart.
        /// </summary>
        private void SwEnableLogging_OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ApplicationSettings.GetInstance().EnableLogging = _swEnableLogging.Checked;
            ApplicationSettings.GetInstance().Update();

            if (_swEnableLogging.Checked)
            {
                Logger.Instance.Start();
            }
            else
            {
                Logger.Instance.Stop();
            }
        }

        /// <summary>
        /// Requires logging to be on and a log path from the logger; either failure shows an
        /// information dialog and returns. Otherwise the log file is passed to OpenFeedbackEmail.
        /// </summary>
        private void BtnUploadLog_OnClick(object sender, EventArgs e)
        {
            if (!ApplicationSettings.GetInstance().EnableLogging)
            {
                Utilities.Utilities.ShowInformation(FragmentManager, _informDialog,
                    "Please enable the logging option.", "Logging Disabled");
                return;
            }

            string filePath = Logger.Instance.GetLogLocation();

            if (filePath == null)
            {
                Utilities.Utilities.ShowInformation(FragmentManager, _informDialog,
                    "We couldn't locate the log file. Please try restarting the app.", "Log File Not Found");
                return;
            }

            File file = new File(filePath);

            Utilities.Utilities.OpenFeedbackEmail(Activity, file);
        }

        /// <summary>
        /// Opens the FAQ section about scan frequency through an ACTION_VIEW intent started from
        /// the host activity.
        /// </summary>
        private void BtnMediaScanFrequencyFaq_OnClick(object sender, EventArgs e)
        {
            Intent intent = new Intent(Intent.ActionView,
                global::Android.Net.Uri.Parse("http://app-website.example/clientforputio/faq.html#media-scan-frequency"));
            Activity.StartActivity(intent);
        }

        /// <summary>
        /// Opens the FAQ section about search providers the same way.
        /// </summary>
        private void BtnMediaSearchProviderFaq_OnClick(object sender, EventArgs e)
        {
            Intent intent = new Intent(Intent.ActionView,
                global::Android.Net.Uri.Parse("http://app-website.example/clientforputio/faq.html#search-providers"));
            Activity.StartActivity(intent);
        }

        /// <summary>
        /// Stores whether video playback resumes from the saved position.
        /// </summary>
        private void SwResumeVideoPlayback_OnClick(object sender, EventArgs e)
        {
            ApplicationSettings.GetInstance().RememberCurrentPlace = _swResumeVideoPlayback.Checked;
            ApplicationSettings.GetInstance().Update();
        }

        /// <summary>
        /// Same as the video switch, but for audio files.
        /// </summary>
        private void SwResumeAudioPlayback_OnClick(object sender, EventArgs e)
        {
            ApplicationSettings.GetInstance().RememberCurrentPlaceForAudioFiles = _swResumeAudioPlayback.Checked;
            ApplicationSettings.GetInstance().Update();
        }

        /// <summary>
        /// Stores the expanded-controls choice; its default when settings are missing is true, per
        /// UpdateDetails.
        /// </summary>
        private void SwShowExpandedControls_OnClick(object sender, EventArgs e)
        {
            ApplicationSettings.GetInstance().ShowExpandedControls = _swShowExpandedControls.Checked;
            ApplicationSettings.GetInstance().Update();
        }

        /// <summary>
        /// Stores whether the next audio file plays automatically.
        /// </summary>
        private void SwAutoPlayNextAudioFile_OnClick(object sender, EventArgs e)
        {
            ApplicationSettings.GetInstance().ChromecastSettingsAutomaticallyAdvanceToNextAudioFile =
                _swAutoPlayNextAudioFile.Checked;
            ApplicationSettings.GetInstance().Update();
        }

        /// <summary>
        /// Stores whether the next video file plays automatically.
        /// </summary>
        private void SwAutoPlayNextVideoFile_OnClick(object sender, EventArgs e)
        {
            ApplicationSettings.GetInstance().ChromecastSettingsAutomaticallyAdvanceToNextVideoFile =
                _swAutoPlayNextVideoFile.Checked;
            ApplicationSettings.GetInstance().Update();
        }

        /// <summary>
        /// Saves the layout choice and shows the warning row while it differs from
        /// ShouldUseTabletLayout.
        /// </summary>
        private void SwUseTabletLayout_OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ApplicationSettings.GetInstance().UseTabletLayout = _swUseTabletLayout.Checked;
            ApplicationSettings.GetInstance().Update();

            _rowGeneralSettingsWarning.Visibility =
                (Utilities.Utilities.ShouldUseTabletLayout() == ApplicationSettings.GetInstance().UseTabletLayout)
                    ? ViewStates.Gone
                    : ViewStates.Visible;
        }

        /// <summary>
        /// Opens a color picker with an alpha slider, seeded with the current color and tagged with
        /// the given dialog id, so OnColorSelected can tell which setting the result belongs to.
        /// </summary>
        private void ShowColorDialog(int dialogId, Color color)
        {
            ColorPickerDialog.Builder builder = ColorPickerDialog.NewBuilder();
            builder.SetColor(color);
            builder.SetShowAlphaSlider(true);
            builder.SetDialogId(dialogId);

            ColorPickerDialog dialog = builder.Create();
            dialog.SetColorPickerDialogListener(this);
            dialog.Show(Activity.FragmentManager, "DefaultColorPickerDialog");
        }

        /// <summary>
        /// For each known dialog type, returns the instance the support fragment manager still
        /// holds under that type's tag or else a new one; any other type gives null. ConfirmDialog
        /// and LoadingDialog are handled here too.
        /// </summary>
        private global::Android.Support.V4.App.DialogFragment GetPreviouslyCreatedDialog<T>()
        {
            if (typeof(T) == typeof(ConfirmDialog))
            {
                return (ConfirmDialog) (Activity.SupportFragmentManager.FindFragmentByTag(TAG_ShowConfirmDialog) ??
                                        new ConfirmDialog());
            }

            if (typeof(T) == typeof(LoadingDialog))
            {
                return (LoadingDialog) (Activity.SupportFragmentManager.FindFragmentByTag(TAG_ShowLoadingDialog) ??
                                        new LoadingDialog());
            }

            if (typeof(T) == typeof(RemoteFolderBrowserDialog))
            {
                return (RemoteFolderBrowserDialog) (Activity.SupportFragmentManager.FindFragmentByTag(
                                                        TAG_ShowRemoteFolderBrowser) ??
                                                    new RemoteFolderBrowserDialog());
            }

            if (typeof(T) == typeof(LocalFolderBrowserDialog))
            {
                // The storage roots are gathered before the lookup, so this work happens even when
                // an existing browser is reused, and only a new browser is given them.
                File[] allStorageLocations = Utilities.Utilities.GetAllStorageLocations(Context)
                    .Select(i => new File(i)).ToArray();

                return
                    (LocalFolderBrowserDialog) (Activity.SupportFragmentManager.FindFragmentByTag(
                                                    TAG_ShowLocalFolderBrowser) ??
                                                new LocalFolderBrowserDialog(allStorageLocations));
            }

            if (typeof(T) == typeof(InformDialog))
            {
                return (InformDialog) (Activity.SupportFragmentManager.FindFragmentByTag(TAG_ShowInformDialog) ??
                                       new InformDialog());
            }

            return null;
        }

        /// <summary>
        /// Builds the account summary from up to three parts: active or expired status, the
        /// download limit, and the tunnel route. With IsAccountActive true, an expiry date and a
        /// limit of 3, the text is the active-until sentence followed by the 3 download(s)
        /// sentence.
        /// </summary>
        private SpannableString GetConstructedSummaryString(Account accountDetails)
        {
            string summary = "";

            // A null IsAccountActive reads as false here, and the else-if below tells null apart
            // from a real false.
            if (accountDetails.IsAccountActive.GetValueOrDefault())
            {
                if (accountDetails.PlanExpiresAt != null)
                {
                    summary += "Your account is active until the " + accountDetails.PlanExpiresAt.Value.ToDateString() +
                               ". ";
                }
                else
                {
                    summary += "Your account is active, but not sure when it'll expire though. ";
                }
            }
            else if (accountDetails.IsAccountActive != null)
            {
                // Expired accounts add a deletion note only for a day count of zero or more; a
                // null or negative count adds nothing.
                summary += "Looks like your account has already expired. ";

                if (accountDetails.NumberOfDayUntilFileDeletion > 0)
                {
                    summary += "And the files under your account will be deleted in " +
                               accountDetails.NumberOfDayUntilFileDeletion.GetValueOrDefault() + "day(s). ";
                }
                else if (accountDetails.NumberOfDayUntilFileDeletion == 0)
                {
                    summary +=
                        "And the files under your account will be deleted today (perhaps, already deleted). ";
                }
            }
            else
            {
                // With no active flag the details aren't treated as loaded, so the waiting message
                // is returned alone, without the limit or route sentences.
                summary = "Oops... something went wrong. We are still waiting for your account details. ";
                return new SpannableString(summary);
            }

            if (accountDetails.SimultaneousDownloadLimit != null)
            {
                summary += "According to the details we got, You can make " +
                           accountDetails.SimultaneousDownloadLimit + " download(s) at a time. ";
            }

            // The null-conditional skips the route sentence both when there are no account
            // settings and when the route name is null.
            if (accountDetails.AccountSettingDetails?.TunnelRouteName != null)
            {
                summary += "All the downloads/uploads you do, will be routed through '" +
                           accountDetails.AccountSettingDetails.TunnelRouteName + "'.";
            }

            // Trim removes the trailing space that each sentence adds.
            SpannableString feedString = new SpannableString(summary.Trim());
            return feedString;
        }

        /// <summary>
        /// Refreshes the controls from the stored settings each time the fragment resumes.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            UpdateDetails();
        }

        /// <summary>
        /// Removes the two subscriptions added in OnCreateView so that events on these shared
        /// objects stop reaching a destroyed view.
        /// </summary>
        public override void OnDestroyView()
        {
            ImageCache.GetInstance().OnImageDownloaded -= OnImageDownloaded;
            Account.OnAccountDetailsReceived -= Account_OnAccountDetailsReceived;

            base.OnDestroyView();
        }

        /// <summary>
        /// Refreshes the controls in the same way as OnResume.
        /// </summary>
        public override void OnMovedIntoFragment()
        {
            UpdateDetails();
        }

        /// <summary>
        /// Ignores failed requests and replies to another request id. Activity?. skips the UI work
        /// when the fragment is detached, and RunOnUiThread moves it off the event's thread.
        /// </summary>
        private void Account_OnAccountDetailsReceived(Account sender, RemoteActionStatus actionStatus, long requestId)
        {
            if (actionStatus != RemoteActionStatus.Success)
                return;
            if (requestId != _requestIdContainer.GetRequestId())
                return;

            Activity?.RunOnUiThread(() =>
            {
                UpdateLoadedUi();
                SetAccountDetails(sender);

                // Only a cached bitmap is shown here; if the cache has none yet, OnImageDownloaded
                // can show it when the cache reports that URL.
                if (sender.AvatarUrl != null)
                {
                    Bitmap avatar = ImageCache.GetInstance().Find(sender.AvatarUrl);

                    if (avatar != null)
                    {
                        if (_lastImageUrl != sender.AvatarUrl)
                        {
                            // The avatar is rounded with a corner radius of 8 before being shown.
                            _lastImage = Utilities.Utilities.GetRoundedCornerBitmap(avatar, 8);
                        }
                        else
                        {
                            _lastImageUrl = sender.AvatarUrl;
                        }
                        
                        SetAvatarImage(_lastImage);
                    }
                }
                else
                {
                    // Without an avatar URL, the flash animation is stopped and the default
                    // profile picture is shown.
                    _imgProfileImage.ClearAnimation();
                    _imgProfileImage.SetBackgroundResource(Resource.Mipmap.NoProfilePicture);
                }
            });
        }

        /// <summary>
        /// Copies the stored settings into every control, using a default for each one when
        /// settings are null. Handlers are removed first so setting Checked or a selection doesn't
        /// write settings back or start scans. Any exception is swallowed and the handlers are
        /// always attached again.
        /// </summary>
        private void UpdateDetails()
        {
            DeattachEventHandlers();

            try
            {
                ApplicationSettings settings = ApplicationSettings.GetInstance();
                string defaultDownloadLocation =
                    global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment
                        .DirectoryDownloads).AbsolutePath;

                _btnSetUploadLocation.Text = settings?.UploadLocationName ?? "Your Files";
                // Only the last path segment is shown, so a/b/Download displays as Download; the
                // public Downloads folder is used when nothing is stored.
                _btnSetDownloadLocation.Text =
                    (settings?.DownloadLocation ?? defaultDownloadLocation).Split('/').Last();
                _swShowImdbInformation.Checked = settings?.ShowImdbRatingInformation ?? true;
                // IndexOf gives -1 when the stored scale is not exactly one of the 16 options.
                _btnChromecastSettingsFontScale.SetSelection(Array.IndexOf(_chromecastFontScaleOptions,
                    settings?.ChromecastSettingsSubtitleFontScale ?? 0.0));

                // Cast-related settings show the warning while the main activity reports an active
                // cast session.
                _rowChromecastSubtitleSettingsWarning.Visibility =
                    (_mainActivity.IsInCastSession) ? ViewStates.Visible : ViewStates.Gone;
                _rowChromecastSettingsWarning.Visibility =
                    (AppLifetimeStaticValues.GetInstance().ChromecastSkipDurationInMs ==
                     ApplicationSettings.GetChromecastSkipDurationInMs(ApplicationSettings.GetInstance()
                         .ChromecastSkipDuration))
                        ? ViewStates.Gone
                        : ViewStates.Visible;
                _rowGeneralSettingsWarning.Visibility =
                    (Utilities.Utilities.ShouldUseTabletLayout() == ApplicationSettings.GetInstance().UseTabletLayout)
                        ? ViewStates.Gone
                        : ViewStates.Visible;
                // The removable-storage check receives the stored path, which may be null when no
                // location was chosen.
                _rowRemovableStorageWarning.Visibility =
                    (StorageUtils.IsInRemovableStorage(settings?.DownloadLocation)) ? ViewStates.Visible : ViewStates.Gone;

                _swEnableLogging.Checked = settings?.EnableLogging ?? false;

                _swEnableMoviesAndTvShows.Checked = settings?.EnableMoviesAndTvShowsCategory ?? false;
                // The frequency spinner keeps its stored selection even while disabled, and is
                // enabled only when the category is on.
                _spinnerMediaScanFrequency.SetSelection(settings?.MediaScanFrequencyValue ?? 0);
                _spinnerMediaScanFrequency.Enabled = settings?.EnableMoviesAndTvShowsCategory ?? false;

                _swResumeVideoPlayback.Checked = settings?.RememberCurrentPlace ?? false;
                _swResumeAudioPlayback.Checked = settings?.RememberCurrentPlaceForAudioFiles ?? false;
                _swShowExpandedControls.Checked = settings?.ShowExpandedControls ?? true;
                _swAutoPlayNextAudioFile.Checked =
                    settings?.ChromecastSettingsAutomaticallyAdvanceToNextAudioFile ?? false;
                _swAutoPlayNextVideoFile.Checked =
                    settings?.ChromecastSettingsAutomaticallyAdvanceToNextVideoFile ?? false;

                _spinnerSearchProvider.SetSelection(settings?.SearchProviderType ?? 0);

                _swUseTabletLayout.Checked = settings?.UseTabletLayout ?? false;

                _spinnerSkipDuration.SetSelection(settings?.ChromecastSkipDuration ?? 0);

                // Asks for account details again on every refresh, and the reply goes through
                // Account_OnAccountDetailsReceived.
                Account.GetAccountDetails(_requestIdContainer);
            }
            catch (Exception)
            {
            }

            AttachEventHandlers();
        }

        /// <summary>
        /// Subscribes every control handler. DeattachEventHandlers must list exactly the same set,
        /// or a handler would either stay active during UpdateDetails or be subscribed twice.
        /// </summary>
        private void AttachEventHandlers()
        {
            _btnSetDownloadLocation.Click += BtnSetDownloadLocation_OnClick;
            _btnSetUploadLocation.Click += BtnSetUploadLocation_OnClick;
            _btnShowPrivacyPolicyStatement.Click += BtnShowPrivacyPolicyStatement_OnClick;

            _swShowImdbInformation.CheckedChange += SwShowImdbInformation_OnCheckedChange;
            _swEnableMoviesAndTvShows.CheckedChange += SwEnableMoviesAndTvShows_OnCheckedChange;

            _btnChromecastSettingsFontColor.Click += BtnChromecastSettingsFontColor_OnClick;
            _btnChromecastSettingsBackgroundColor.Click += BtnChromecastSettingsBackgroundColor_OnClick;
            _btnChromecastSettingsReset.Click += BtnChromecastSettingsReset_OnClick;
            _btnChromecastSettingsFontScale.OnOptionSelected += BtnChromecastSettingsFontScale_OnOptionSelected;

            _swEnableLogging.CheckedChange += SwEnableLogging_OnCheckedChange;
            _btnUploadLog.Click += BtnUploadLog_OnClick;

            _spinnerMediaScanFrequency.OnOptionSelected += SpinnerMediaScanFrequency_OnOptionSelected;
            _btnMediaScanFrequencyFaq.Click += BtnMediaScanFrequencyFaq_OnClick;

            _swResumeVideoPlayback.Click += SwResumeVideoPlayback_OnClick;
            _swResumeAudioPlayback.Click += SwResumeAudioPlayback_OnClick;
            _swShowExpandedControls.Click += SwShowExpandedControls_OnClick;
            _swAutoPlayNextAudioFile.Click += SwAutoPlayNextAudioFile_OnClick;
            _swAutoPlayNextVideoFile.Click += SwAutoPlayNextVideoFile_OnClick;

            _spinnerSearchProvider.OnOptionSelected += SpinnerSearchProvider_OnOptionSelected;
            _btnSearchProviderFaq.Click += BtnMediaSearchProviderFaq_OnClick;

            _swUseTabletLayout.CheckedChange += SwUseTabletLayout_OnCheckedChange;

            _spinnerSkipDuration.OnOptionSelected += SpinnerSkipDuration_OnOptionSelected;
        }

        /// <summary>
        /// Mirror of AttachEventHandlers; used by UpdateDetails around its programmatic control
        /// changes.
        /// </summary>
        private void DeattachEventHandlers()
        {
            _btnSetDownloadLocation.Click -= BtnSetDownloadLocation_OnClick;
            _btnSetUploadLocation.Click -= BtnSetUploadLocation_OnClick;
            _btnShowPrivacyPolicyStatement.Click -= BtnShowPrivacyPolicyStatement_OnClick;

            _swShowImdbInformation.CheckedChange -= SwShowImdbInformation_OnCheckedChange;
            _swEnableMoviesAndTvShows.CheckedChange -= SwEnableMoviesAndTvShows_OnCheckedChange;

            _btnChromecastSettingsFontColor.Click -= BtnChromecastSettingsFontColor_OnClick;
            _btnChromecastSettingsBackgroundColor.Click -= BtnChromecastSettingsBackgroundColor_OnClick;
            _btnChromecastSettingsReset.Click -= BtnChromecastSettingsReset_OnClick;
            _btnChromecastSettingsFontScale.OnOptionSelected -= BtnChromecastSettingsFontScale_OnOptionSelected;

            _swEnableLogging.CheckedChange -= SwEnableLogging_OnCheckedChange;
            _btnUploadLog.Click -= BtnUploadLog_OnClick;

            _spinnerMediaScanFrequency.OnOptionSelected -= SpinnerMediaScanFrequency_OnOptionSelected;
            _btnMediaScanFrequencyFaq.Click -= BtnMediaScanFrequencyFaq_OnClick;

            _swResumeVideoPlayback.Click -= SwResumeVideoPlayback_OnClick;
            _swResumeAudioPlayback.Click -= SwResumeAudioPlayback_OnClick;
            _swShowExpandedControls.Click -= SwShowExpandedControls_OnClick;
            _swAutoPlayNextAudioFile.Click -= SwAutoPlayNextAudioFile_OnClick;
            _swAutoPlayNextVideoFile.Click -= SwAutoPlayNextVideoFile_OnClick;

            _spinnerSearchProvider.OnOptionSelected -= SpinnerSearchProvider_OnOptionSelected;
            _btnSearchProviderFaq.Click -= BtnMediaSearchProviderFaq_OnClick;

            _swUseTabletLayout.CheckedChange -= SwUseTabletLayout_OnCheckedChange;

            _spinnerSkipDuration.OnOptionSelected -= SpinnerSkipDuration_OnOptionSelected;
        }

        /// <summary>
        /// Image-cache callback. It acts only when the downloaded location is the current account's
        /// avatar URL, and it marshals to the UI thread and skips when detached.
        /// </summary>
        private void OnImageDownloaded(string imageLocation, Bitmap imageObj, object context)
        {
            if (imageLocation != Account.AccountDetails?.AvatarUrl)
            {
                return;
            }

            Activity?.RunOnUiThread(() =>
            {
                if (_lastImageUrl != imageLocation)
                {
                    _lastImage = Utilities.Utilities.GetRoundedCornerBitmap(imageObj, 8);
                }
                else
                {
                    _lastImageUrl = imageLocation;
                }
                
                SetAvatarImage(_lastImage);
            });
        }

        /// <summary>
        /// Fills the summary, username and email from the account; the summary text comes from
        /// GetConstructedSummaryString.
        /// </summary>
        private void SetAccountDetails(Account account)
        {
            _txtAccountSummary.TextFormatted = GetConstructedSummaryString(account);
            _txtUsername.Text = account.Username;
            _txtEmail.Text = account.EmailAddress;
        }

        /// <summary>
        /// Stops the flash animation and shows the bitmap as the image view's background. Any
        /// exception is swallowed so a late image callback cannot crash the screen.
        /// </summary>
        private void SetAvatarImage(Bitmap avatar)
        {
            try
            {
                _imgProfileImage.ClearAnimation();
                _imgProfileImage.Background = new BitmapDrawable(Resources, avatar);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts one flash animation on the avatar and the three text views and shows placeholder
        /// text. Text and background are both light gray, so the placeholders look like gray bars
        /// until UpdateLoadedUi restores the colors.
        /// </summary>
        private void UpdateLoadingUi()
        {
            var animation = AnimationUtils.LoadAnimation(Context, Resource.Animation.anim_flash_animation);
            _imgProfileImage.StartAnimation(animation);
            _txtAccountSummary.StartAnimation(animation);
            _txtUsername.StartAnimation(animation);
            _txtEmail.StartAnimation(animation);

            _txtAccountSummary.TextFormatted =
                new SpannableString("Still waiting for your details. Not sure what to say.");
            _txtUsername.Text = "Awaiting Details..";
            _txtEmail.Text = "Waiting for Your Account Details...";
            _imgProfileImage.SetBackgroundResource(Resource.Drawable.no_profile_picture);

            _txtAccountSummary.SetBackgroundColor(Color.LightGray);
            _txtUsername.SetBackgroundColor(Color.LightGray);
            _txtEmail.SetBackgroundColor(Color.LightGray);

            _txtAccountSummary.SetTextColor(Color.LightGray);
            _txtUsername.SetTextColor(Color.LightGray);
            _txtEmail.SetTextColor(Color.LightGray);
        }

        /// <summary>
        /// Restores normal text colors and clears the text animations only; the avatar's animation
        /// is cleared by SetAvatarImage or by the no-avatar branch.
        /// </summary>
        private void UpdateLoadedUi()
        {
            _txtAccountSummary.ClearAnimation();
            _txtUsername.ClearAnimation();
            _txtEmail.ClearAnimation();

            _txtAccountSummary.SetBackgroundColor(Color.Transparent);
            _txtUsername.SetBackgroundColor(Color.Transparent);
            _txtEmail.SetBackgroundColor(Color.Transparent);

            _txtAccountSummary.SetTextColor(new Color(100, 100, 100));
            _txtUsername.SetTextColor(Color.Black);
            _txtEmail.SetTextColor(new Color(136, 136, 136));
        }

        /// <summary>
        /// Called by the color picker with the dialog id given in ShowColorDialog. The id selects
        /// which setting receives the ARGB value. Update still runs for an id that matches neither
        /// color.
        /// </summary>
        public void OnColorSelected(int dialogId, Color color)
        {
            if (dialogId == (int) SelectedColorDialog.None)
            {
                return;
            }

            ApplicationSettings settings = ApplicationSettings.GetInstance();

            if (dialogId == (int) SelectedColorDialog.ChromecastSubtitleForegroundColor)
            {
                settings.ChromecastSettingsSubtitleForegroundColor = color.ToArgb();
            }
            else if (dialogId == (int) SelectedColorDialog.ChromecastSubtitleBackgroundColor)
            {
                settings.ChromecastSettingsSubtitleBackgroundColor = color.ToArgb();
            }

            settings.Update();
        }

        /// <summary>
        /// Dismissing the picker without a choice leaves the settings unchanged.
        /// </summary>
        public void OnDialogDismissed(int dialogId)
        {
        }
        
        private NestedGridView _forDexPurposes;
    }
}
