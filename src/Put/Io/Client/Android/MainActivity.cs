using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Cast;
using Android.Gms.Cast.Framework;
using Android.Gms.Cast.Framework.Media;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V4.Provider;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Crashlytics;
using Java.Interop;
using Newtonsoft.Json;
using Org.Json;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Activities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.UI.Views;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.CastSupport;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Entities = Put.Io.Client.Android.Code.Classes.Entities;
using Utilities = Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android
{
    /// <summary>
    /// Activity that is not the launcher entry. It implements the Cast state and overlay listeners,
    /// the download-complete callback and the storage-permission callback, which are served by
    /// OnCastStateChanged, OnOverlayDismissed, OnDownloadsCompleted and
    /// OnStoragePermissionsRequested.
    /// </summary>
    [Activity(Label = "Client for Put.Io", MainLauncher = false, Icon = "@drawable/IcoPutIo", Theme = "@style/themeMain")]
    public class MainActivity : AppCompatActivity, ICastStateListener, IIntroductoryOverlayOnOverlayDismissedListener, IDownloadCompleteCallback, xdm.StoragePermissionsHandler.ICallback
    {
        /// <summary>
        /// The toolbar's Tag doubles as the search-mode flag: true while the search field is
        /// expanded, false or null otherwise. ToggleSearchState flips it, and most other code reads
        /// it with false as the fallback for null.
        /// </summary>
        private global::Android.Support.V7.Widget.Toolbar _mainToolbar;
        private TextView _lblApplicationTitle;
        private ProgressBar _prgStorage;
        private TextView _lblStorage;
        private ListView _lstDrawerOptions;
        private global::Android.Support.V4.Widget.DrawerLayout _drawerLayout;
        private RelativeLayout _btnSearch;
        private ImageView _imgSearch;
        private ProgressBar _prgSearchLoadingStatus;
        private EditText _txtSearch;
        private ImageButton _btnDrawerArrowToggle;
        private CustomActionBarDrawerToggle _drawerToggle;
        private Button _btnLogout;
        private ImageView _btnAbout;
        private DrawerOptionsAdapter _optionsAdapter;
        private ViewStub _castMiniControllerContainer;
        private CustomMiniControllerFragment _castMiniController;
        private global::Android.Support.V7.App.MediaRouteButton _mediaRouteButton;
        /// <summary>
        /// Polls account details, transfer count, friend requests and the update check. It shares
        /// Timer_OnElapsed with _fragmentUpdateTimer, and that handler tells the two timers apart
        /// by sender.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Ticks the fragments: the shown one through OnTimerElapsed and the hidden ones through
        /// OnBackgroundTimerElapsed.
        /// </summary>
        private Timer _fragmentUpdateTimer;
        /// <summary>
        /// Animates the storage bar through this activity's StorageProgress property, which it
        /// reaches through the exported setStorageProgress and getStorageProgress.
        /// </summary>
        private ObjectAnimator _prgressBarAnimator;
        /// <summary>
        /// ToggleSearchState applies state 1 to the drawer arrow when entering search mode and
        /// state 2 when leaving it. OnCreateOptionsMenu applies state 1 to both the arrow and the
        /// search field background.
        /// </summary>
        private PorterDuffColorFilter _filterDrawerArrowState1;
        private PorterDuffColorFilter _filterDrawerArrowState2;
        /// <summary>
        /// Request id holders passed to each remote fetch. Account details use a single-id
        /// container, while both friend fetches share one list container.
        /// </summary>
        private RequestIdContainer _requestIdAccountSettings;
        private RequestIdListContainer _requestIdTransferCount;
        private RequestIdListContainer _requestIdFriendRequestCount;
        /// <summary>
        /// OnCreate recovers the four confirm dialogs by tag, so each must always be shown under
        /// the same tag to be found again after recreation. The logout dialog is the exception and
        /// may use either of its two tags.
        /// </summary>
        private ConfirmDialog _exitApplicationConfirmDialog;
        private ConfirmDialog _logoutConfirmDialog;
        private ConfirmDialog _openCompletedDownloadConfirmDialog;
        private ConfirmDialog _getUpdateConfirmDialog;
        private LoadingDialog _loadingDialog;
        private InformDialog _infoDialog;
        /// <summary>
        /// All seven content fragments live in rltItemsViewFragmentContainer, and _currentFragment
        /// points to whichever one SelectFragment last showed.
        /// </summary>
        private ItemsViewFragment _mainItemViewFragment;
        private VideoDetailViewFragment _videoItemViewFragment;
        private FileDetailViewFragment _fileItemViewFragment;
        private SharedDetailViewFragment _sharedDetailViewFragment;
        private MediaDetailItemsFragment _mediaDetailItemsFragment;
        private MediaDetailsVideoListFragment _mediaDetailsVideoListFragment;
        private SettingsViewFragment _settingsViewFragment;
        private ControlledViewFragment _currentFragment;
        private DrawerOptions _drawerOptions;
        /// <summary>
        /// Index of the checked drawer row, used directly as a PutIoViewType value. Unlike
        /// _currentViewType, it is also set when Settings is chosen.
        /// </summary>
        private int _currentDrawerOption;
        /// <summary>
        /// Tracks whether _drawerOptions is showing. Its OnShown and OnDismissed events keep it
        /// current, and it is saved across recreation.
        /// </summary>
        private bool _isOptionDrawerVisible;
        private Bundle _currentBundle;
        /// <summary>
        /// The last badge counts shown in the drawer, compared with new values so that the adapter
        /// is updated only when a count changes.
        /// </summary>
        private TransferCount _currentTransferCount;
        private int _currentFriendRequestCount;
        /// <summary>
        /// Drawer state last requested through ShowDrawerOptions. It is saved and reapplied if the
        /// options were visible at save time.
        /// </summary>
        private DrawerState _currentDrawerState = DrawerState.Unknown;
        private CastSession _castSession;
        private SessionManager _sessionManager;
        /// <summary>
        /// Registered on the remote client before each load. Its status event opens the expanded
        /// controls and then unregisters it.
        /// </summary>
        private RemoteMediaClientListener _remoteMediaClientListener;
        /// <summary>
        /// Created in the parameterless constructor. OnCastStateChanged removes it and re-adds it
        /// on the current remote client.
        /// </summary>
        private readonly ChromecastProgressListener _castProgressListener;
        private IMenuItem _mediaRouteMenuItem;
        private IIntroductoryOverlay _introductoryOverlay;
        /// <summary>
        /// Playlist bound to the connected cast session. It is rebuilt on every Connected state and
        /// reports the next file to play.
        /// </summary>
        private CastMediaPlayList _autoPlayingPlayList;
        /// <summary>
        /// Drawer section the user last chose, other than Settings. Back navigation and
        /// parent-directory requests use it to decide where to return.
        /// </summary>
        private PutIoViewType _currentViewType;
        /// <summary>
        /// Footer texts for the storage summary and for the logged-in user.
        /// _isShowingStorageDetails chooses which one _lblStorage shows, and a click on the storage
        /// bar switches between them.
        /// </summary>
        private String _strStorageDetails;
        private String _strLoggedInDetails;
        private bool _isShowingStorageDetails;
        /// <summary>
        /// Low-importance notification channel used for the download-completed notification.
        /// </summary>
        private readonly NotificationChannelDetails _downloadServiceChannel = new NotificationChannelDetails("put.io.client.android.download_service", "Download Service", NotificationImportance.Low);

        /// <summary>
        /// True when Cast gave a session manager and its current session has a remote media client.
        /// It is false without Play Services, because _sessionManager then stays null.
        /// </summary>
        public bool IsInCastSession => _sessionManager?.CurrentCastSession?.RemoteMediaClient != null;
        /// <summary>
        /// Also requires the connected device to report video output. It is only evaluated after
        /// IsInCastSession holds, so the session is non-null at that point.
        /// </summary>
        public bool IsInVideoCastSession => IsInCastSession && _sessionManager.CurrentCastSession.CastDevice.HasCapability(CastDevice.CapabilityVideoOut);

        /// <summary>
        /// Pending removable-storage requests, keyed by the request code used to start the folder
        /// grant; OnActivityResult looks up the code to accept or reject the matching request.
        /// Being static, the map belongs to the class rather than to one activity instance.
        /// </summary>
        static Dictionary<int, xdm.StoragePermissionsHandler.StoragePermissionsDetail.Request> _storagePermissionRequests = new Dictionary<int, xdm.StoragePermissionsHandler.StoragePermissionsDetail.Request>();

        /// <summary>
        /// Subscribes the progress handler once per instance. The listener is attached to a remote
        /// client only in OnCastStateChanged.
        /// </summary>
        public MainActivity()
        {
            _castProgressListener = new ChromecastProgressListener();
            _castProgressListener.OnProgressUpdatedEvent += CastCastProgressListenerOnCastProgressUpdatedEvent;
        }

        public MainActivity(View viewMain) { }

        /// <summary>
        /// Exported to Java so that the ObjectAnimator built in OnCreate can reach the
        /// StorageProgress property by its setter and getter names. Renaming either method stops
        /// the storage bar animation.
        /// </summary>
        [Export]
        public void setStorageProgress(int progress)
        {
            _prgStorage.Progress = progress;
        }

        [Export]
        public int getStorageProgress()
        {
            return _prgStorage.Progress;
        }

        /// <summary>
        /// Builds the drawer adapter, adds the fragments on a fresh start, resets the drawer and
        /// storage UI, wires all handlers, fires the first remote fetches and starts both timers.
        /// OnCreate calls it last, because it needs every view, helper and fragment to exist.
        /// </summary>
        private void Initialize()
        {
            // Row order must match the PutIoViewType values, because drawer positions are cast
            // straight to PutIoViewType. Feedback, at index 8, is handled separately in
            // LstDrawerOptions_OnItemClick.
            _optionsAdapter = new DrawerOptionsAdapter(this, new List<Tuple<string, int>>
            {
                new Tuple<string, int>("Files", Resource.Drawable.ic_insert_drive_file_white_24dp),
                new Tuple<string, int>("Transfers",Resource.Drawable.ic_sync_disabled_white_24dp),
                new Tuple<string, int>("Uploads", Resource.Drawable.ic_cloud_upload_white_24dp),
                new Tuple<string, int>("Downloads", Resource.Drawable.ic_archive_white_24dp),
                new Tuple<string, int>("Sharing", Resource.Drawable.ic_wifi_tethering_white_24dp),
                new Tuple<string, int>("Trash", Resource.Drawable.ic_delete_forever_white_24dp),
                new Tuple<string, int>("Movies & TV Shows", Resource.Drawable.ic_video_library_white_24dp),
                new Tuple<string, int>("Settings", Resource.Drawable.ic_settings_white_24dp),
                new Tuple<string, int>("Feedback",Resource.Drawable.ic_feedback_white_24dp)
            });

            // Runs only on a fresh start. After recreation the fragment manager has already
            // restored these fragments under their tags and OnCreate has picked them up, so adding
            // them again would create duplicates.
            if (SupportFragmentManager.FindFragmentByTag("MainActivity.ItemsView") == null)
            {
                var currentFragmentTransaction = SupportFragmentManager.BeginTransaction();

                currentFragmentTransaction.Add(Resource.Id.rltItemsViewFragmentContainer, _settingsViewFragment, "MainActivity.SettingView");
                currentFragmentTransaction.Add(Resource.Id.rltItemsViewFragmentContainer, _videoItemViewFragment, "MainActivity.VideoDetail");
                currentFragmentTransaction.Add(Resource.Id.rltItemsViewFragmentContainer, _fileItemViewFragment, "MainActivity.FileDetail");
                currentFragmentTransaction.Add(Resource.Id.rltItemsViewFragmentContainer, _sharedDetailViewFragment, "MainActivity.SharingView");
                currentFragmentTransaction.Add(Resource.Id.rltItemsViewFragmentContainer, _mediaDetailItemsFragment, "MainActivity.MediaDetailItems");
                currentFragmentTransaction.Add(Resource.Id.rltItemsViewFragmentContainer, _mediaDetailsVideoListFragment, "MainActivity.MediaDetailVideoList");

                // The items view is added last and is the only fragment shown, becoming
                // _currentFragment.
                currentFragmentTransaction.Add(Resource.Id.rltItemsViewFragmentContainer, _mainItemViewFragment, "MainActivity.ItemsView");

                currentFragmentTransaction.Hide(_settingsViewFragment);
                currentFragmentTransaction.Hide(_videoItemViewFragment);
                currentFragmentTransaction.Hide(_fileItemViewFragment);
                currentFragmentTransaction.Hide(_sharedDetailViewFragment);
                currentFragmentTransaction.Hide(_mediaDetailItemsFragment);
                currentFragmentTransaction.Hide(_mediaDetailsVideoListFragment);
                currentFragmentTransaction.Show(_currentFragment = _mainItemViewFragment);
                currentFragmentTransaction.Commit();
            }

            CacheUtilities.LoadupEverything();

            _lblStorage.Text = "Awaiting Details...";
            _prgStorage.Progress = 0;
            _lstDrawerOptions.Adapter = _optionsAdapter;
            _isShowingStorageDetails = true;
            // Files is the starting section, and drawer row 0 is checked to match it.
            _currentDrawerOption = (int)PutIoViewType.File;

            // The storage bar animation lasts 300 ms and slows toward its end.
            _prgressBarAnimator.SetDuration(300);
            _prgressBarAnimator.SetInterpolator(new DecelerateInterpolator());

            _lstDrawerOptions.SetItemChecked(0, true);
            _currentViewType = PutIoViewType.File;

            // Removing before attaching keeps each handler subscribed exactly once, because
            // removing a handler that was never subscribed does nothing in C# events.
            RemoveEventHandlers();
            AttachEventHandlers();

            // These fetches answer through static events handled in this class, and those handlers
            // move to the UI thread before touching views.
            Account.GetAccountDetails(_requestIdAccountSettings);
            TransferCount.GetDetails(_requestIdTransferCount);
            global::Put.Io.Client.Android.Code.Classes.Entities.Friend.GetWaitingRequests(_requestIdFriendRequestCount);
            global::Put.Io.Client.Android.Code.Classes.Entities.Friend.GetAllFriends(_requestIdFriendRequestCount);

            StartUpdateTimer();
            StartFragmentUpdateTimer();
        }

        /// <summary>
        /// Subscribes every event this activity listens to: static model events, timers, views,
        /// fragments, the drawer, dialogs, the download manager and the remote media listener.
        /// RemoveEventHandlers undoes each subscription one for one, so any addition here needs a
        /// matching removal there.
        /// </summary>
        private void AttachEventHandlers()
        {
            Logger.Instance.Log("Attaching event handlers.");

            Account.OnAccountDetailsReceived += Account_OnAccountDetailsReceived;
            TransferCount.OnTransferCountDetailsReceived += TransferCount_OnTransferCountDetailsReceived;
            FriendCache.GetInstance().OnFriendRequestCountModified += Handle_OnFriendRequestCountModified;
            ApplicationUpdaterService.Instance.OnApplicationUpdateFound += UpdateService_OnApplicationUpdateFound;

            // Both timers share one handler, and Timer_OnElapsed branches on the sender.
            _timer.Elapsed += Timer_OnElapsed;
            _fragmentUpdateTimer.Elapsed += Timer_OnElapsed;

            _btnSearch.Click += ImgSearch_OnClick;
            _lstDrawerOptions.ItemClick += LstDrawerOptions_OnItemClick;
            _txtSearch.TextChanged += TxtSearch_OnTextChanged;

            _mainItemViewFragment.OnSpecialFileSelected += MainItemViewFragment_OnSpecialFileSelected;
            _fileItemViewFragment.OnSpecialFileSelected += FileItemViewFragment_OnSpecialFileSelected;
            // The video and file detail fragments both use the same parent-directory handler.
            _videoItemViewFragment.OnParentDirectoryRequested += VideoItemViewFragment_OnParentDirectoryRequested;
            _fileItemViewFragment.OnParentDirectoryRequested += VideoItemViewFragment_OnParentDirectoryRequested;
            _fileItemViewFragment.OnAudioDetailsReceivedForCasting += FileItemViewFragment_OnAudioDetailsReceivedForCasting;
            _videoItemViewFragment.OnVideoDetailsReceivedForCasting += VideoItemViewFragment_OnVideoDetailsReceivedForCasting;
            _videoItemViewFragment.OnSpecialFileSelected += VideoItemViewFragment_OnSpecialFileSelected;
            _mediaDetailItemsFragment.OnMediaDetailItemChosen += MediaDetailItemsFragment_OnMediaDetailItemChosen;
            _mediaDetailItemsFragment.OnRecentMediaItemSelected += MediaDetailItemsFragment_OnRecentMediaItemSelected;
            _mediaDetailsVideoListFragment.OnFileSelected += MediaDetailsVideoListFragment_OnFileSelected;

            _drawerLayout.DrawerOpened += DrawerLayout_OnDrawerOpened;
            _drawerLayout.DrawerClosed += DrawerLayout_OnDrawerClosed;
            _drawerLayout.DrawerSlide += DrawerLayout_OnDrawerSlide;

            _drawerOptions.OnShown += DrawerOptions_OnShown;
            _drawerOptions.OnDismissed += DrawerOptions_OnDismissed;

            _btnLogout.Click += BtnLogout_Click;
            _btnAbout.Click += BtnAbout_OnClick;
            _prgStorage.Click += PrgStorage_OnClick;

            xdm.DownloadManager.Instance.OnDownloadCompleted += DownloadManager_OnDownloadCompleted;
            _exitApplicationConfirmDialog.OnOptionSelected += ExitApplicationConfirmDialog_OnOptionSelected;
            _logoutConfirmDialog.OnOptionSelected += LogoutConfirmDialog_OnOptionSelected;
            _openCompletedDownloadConfirmDialog.OnOptionSelected += OpenCompletedDownloadConfirmDialog_OnOptionSelected;
            _getUpdateConfirmDialog.OnOptionSelected += GetUpdateConfirmDialog_OnOptionSelected;

            _remoteMediaClientListener.OnStatusUpdatedEvent += RemoteMediaClientListener_OnStatusUpdatedEvent;

            // Makes this activity the callback of DownloadCompleteListener, so
            // OnDownloadsCompleted fires here. UninstallCallback undoes this in
            // RemoveEventHandlers.
            DownloadCompleteListener.SetCallback(this);
        }

        /// <summary>
        /// Called before every AttachEventHandlers and from OnPause. While the activity is paused,
        /// no model events, timer ticks or dialog results reach it.
        /// </summary>
        private void RemoveEventHandlers()
        {
            Logger.Instance.Log("Removing event handlers.");

            Account.OnAccountDetailsReceived -= Account_OnAccountDetailsReceived;
            TransferCount.OnTransferCountDetailsReceived -= TransferCount_OnTransferCountDetailsReceived;
            FriendCache.GetInstance().OnFriendRequestCountModified -= Handle_OnFriendRequestCountModified;
            ApplicationUpdaterService.Instance.OnApplicationUpdateFound -= UpdateService_OnApplicationUpdateFound;

            _timer.Elapsed -= Timer_OnElapsed;
            _fragmentUpdateTimer.Elapsed -= Timer_OnElapsed;

            _btnSearch.Click -= ImgSearch_OnClick;
            _lstDrawerOptions.ItemClick -= LstDrawerOptions_OnItemClick;
            _txtSearch.TextChanged -= TxtSearch_OnTextChanged;

            _mainItemViewFragment.OnSpecialFileSelected -= MainItemViewFragment_OnSpecialFileSelected;
            _fileItemViewFragment.OnSpecialFileSelected -= FileItemViewFragment_OnSpecialFileSelected;
            _videoItemViewFragment.OnParentDirectoryRequested -= VideoItemViewFragment_OnParentDirectoryRequested;
            _fileItemViewFragment.OnParentDirectoryRequested -= VideoItemViewFragment_OnParentDirectoryRequested;
            _fileItemViewFragment.OnAudioDetailsReceivedForCasting -= FileItemViewFragment_OnAudioDetailsReceivedForCasting;
            _videoItemViewFragment.OnVideoDetailsReceivedForCasting -= VideoItemViewFragment_OnVideoDetailsReceivedForCasting;
            _videoItemViewFragment.OnSpecialFileSelected -= VideoItemViewFragment_OnSpecialFileSelected;
            _mediaDetailItemsFragment.OnMediaDetailItemChosen -= MediaDetailItemsFragment_OnMediaDetailItemChosen;
            _mediaDetailItemsFragment.OnRecentMediaItemSelected -= MediaDetailItemsFragment_OnRecentMediaItemSelected;
            _mediaDetailsVideoListFragment.OnFileSelected -= MediaDetailsVideoListFragment_OnFileSelected;

            _drawerLayout.DrawerOpened -= DrawerLayout_OnDrawerOpened;
            _drawerLayout.DrawerClosed -= DrawerLayout_OnDrawerClosed;
            _drawerLayout.DrawerSlide -= DrawerLayout_OnDrawerSlide;

            _drawerOptions.OnShown -= DrawerOptions_OnShown;
            _drawerOptions.OnDismissed -= DrawerOptions_OnDismissed;

            _btnLogout.Click -= BtnLogout_Click;
            _btnAbout.Click -= BtnAbout_OnClick;
            _prgStorage.Click -= PrgStorage_OnClick;

            xdm.DownloadManager.Instance.OnDownloadCompleted -= DownloadManager_OnDownloadCompleted;
            _exitApplicationConfirmDialog.OnOptionSelected -= ExitApplicationConfirmDialog_OnOptionSelected;
            _logoutConfirmDialog.OnOptionSelected -= LogoutConfirmDialog_OnOptionSelected;
            _openCompletedDownloadConfirmDialog.OnOptionSelected -= OpenCompletedDownloadConfirmDialog_OnOptionSelected;
            _getUpdateConfirmDialog.OnOptionSelected -= GetUpdateConfirmDialog_OnOptionSelected;

            _remoteMediaClientListener.OnStatusUpdatedEvent -= RemoteMediaClientListener_OnStatusUpdatedEvent;

            DownloadCompleteListener.UninstallCallback();
        }

        /// <summary>
        /// Styles the Cast mini controller's title and progress bar, and hooks the click and
        /// long-click on its file thumbnail. A null fragment is skipped, and each child view is
        /// null-checked because it is looked up by id.
        /// </summary>
        private void SetupMiniControllerStyle(CustomMiniControllerFragment miniControllerFragment)
        {
            if (miniControllerFragment == null)
                return;

            var mainView = miniControllerFragment.View as ViewGroup;
            var castTitle = mainView?.FindViewById(Resource.Id.text1) as TextView;
            var progressBar = mainView?.FindViewById(Resource.Id.progressBar) as ProgressBar;

            castTitle?.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Italic);
            castTitle?.SetTextColor(Color.DarkGray);

            if (progressBar != null)
                progressBar.ProgressDrawable = VersionIndependantUtils.GetDrawable(this, Resource.Drawable.cast_mini_controller_progress_drawable);

            // Unsubscribing first means repeated calls leave exactly one subscription per event.
            miniControllerFragment.OnFileDetailNavigationViewClicked -= MiniControllerFragment_OnFileDetailNavigationViewClicked;
            miniControllerFragment.OnFileDetailNavigationViewLongClicked -= MiniControllerFragment_OnFileDetailNavigationViewLongClicked;
            miniControllerFragment.OnFileDetailNavigationViewClicked += MiniControllerFragment_OnFileDetailNavigationViewClicked;
            miniControllerFragment.OnFileDetailNavigationViewLongClicked += MiniControllerFragment_OnFileDetailNavigationViewLongClicked;
        }

        /// <summary>
        /// Recolours the Cast route button: reads its default icon from the MediaRouter theme's
        /// styled attributes, then tints it with the given colour resource. A null button is
        /// skipped.
        /// </summary>
        private void UpdateMediaRouteButtonStyle(global::Android.Support.V7.App.MediaRouteButton mediaRouteButton, int colorResourceId)
        {
            if (mediaRouteButton == null)
                return;

            const int mediaRouteButtonStyle = Resource.Style.Theme_MediaRouter;
            const int mediaRouteDefaultIconDrawableId = Resource.Styleable.MediaRouteButton_externalRouteEnabledDrawable;

            var contextThemeWrapper = new ContextThemeWrapper(this, mediaRouteButtonStyle);
            var styledAttributes = contextThemeWrapper.ObtainStyledAttributes(null, Resource.Styleable.MediaRouteButton, Resource.Attribute.mediaRouteButtonStyle, 0);
            var mediaRouterButtonDrawable = styledAttributes.GetDrawable(mediaRouteDefaultIconDrawableId);

            var drawableColor = VersionIndependantUtils.GetColor(this, colorResourceId);
            // Recycle hands the typed array back to the framework. The drawable is read from it
            // before this call.
            styledAttributes.Recycle();

            // Lollipop and later tint through DrawableCompat. Older versions mutate the drawable
            // first, so the colour filter does not change other users of the same drawable state.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                DrawableCompat.SetTint(mediaRouterButtonDrawable, drawableColor);
            else
                mediaRouterButtonDrawable.Mutate().SetColorFilter(drawableColor, PorterDuff.Mode.SrcIn);

            mediaRouteButton?.SetRemoteIndicatorDrawable(mediaRouterButtonDrawable);
        }

        /// <summary>
        /// Switches the toolbar between title mode and search mode. It does nothing when
        /// expectedState is given and already holds. Entering search widens the field over the
        /// title, runs the background transition forward, whitens the route button, shows the close
        /// icon and reapplies the field's text as the filter. Leaving reverses these steps and
        /// clears the filter.
        /// </summary>
        public void ToggleSearchState(bool? expectedState = null, bool shouldChangeButtonVisibility = true)
        {
            // A toolbar with no Tag yet counts as not searching.
            if (_mainToolbar.Tag == null)
                _mainToolbar.Tag = false;

            // Example: ToggleSearchState(false) while Tag is false returns here, so callers can
            // force search off without checking the current mode first.
            if (expectedState.HasValue && expectedState.Value == (bool) _mainToolbar.Tag)
                return;

            var wasBackgroundWhite = (bool) _mainToolbar.Tag;
            // Assumes the toolbar background is a TransitionDrawable. Its 250 ms forward and
            // reverse transitions animate between the two toolbar looks.
            var transitionDrawable = (TransitionDrawable) _mainToolbar.Background;
            var layoutparamsTitle = (LinearLayout.LayoutParams) _lblApplicationTitle.LayoutParameters;
            var layoutparamsSearch = (LinearLayout.LayoutParams) _txtSearch.LayoutParameters;

            _mainToolbar.Tag = !wasBackgroundWhite;
            _currentFragment?.OnDrawerOpenStateChanged(!wasBackgroundWhite);

            if (!wasBackgroundWhite)
            {
                layoutparamsTitle.Width = 0;
                layoutparamsSearch.Width = ViewGroup.LayoutParams.MatchParent;

                layoutparamsTitle.Weight = 0;
                layoutparamsSearch.Weight = 1;

                transitionDrawable.StartTransition(250);

                UpdateMediaRouteButtonStyle(_mediaRouteButton, Resource.Color.White);

                // Entering search reapplies any text still in the field as the filter.
                _currentFragment?.OnSearchFilterChanged(_txtSearch.Text);
            }
            else
            {
                layoutparamsTitle.Width = ViewGroup.LayoutParams.MatchParent;
                layoutparamsSearch.Width = 0;

                layoutparamsTitle.Weight = 1;
                layoutparamsSearch.Weight = 0;

                transitionDrawable.ReverseTransition(250);

                UpdateMediaRouteButtonStyle(_mediaRouteButton, Resource.Color.colorPrimary);

                // Leaving search sends an empty filter but keeps the field's text, so re-entering
                // search restores the old filter.
                _currentFragment?.OnSearchFilterChanged("");
            }

            // Status bar colouring needs Lollipop or later. Any failure there is ignored, so the
            // toggle still completes.
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                    Window.SetStatusBarColor(new Color(!wasBackgroundWhite ? ContextCompat.GetColor(this, Resource.Color.colorPrimary) : ContextCompat.GetColor(this, Resource.Color.White)));
                }
            }
            catch { }

            _lblApplicationTitle.LayoutParameters = layoutparamsTitle;
            _txtSearch.LayoutParameters = layoutparamsSearch;

            // Two animation objects are created because each view gets its own started animation.
            var alphaAnimation = new AlphaAnimation(0.0f, 1.0f) { Duration = 250 };
            var alphaAnimation2 = new AlphaAnimation(0.0f, 1.0f) { Duration = 250 };

            _txtSearch.Alpha = 1.0f;
            _lblApplicationTitle.Alpha = 1.0f;

            _txtSearch.StartAnimation(alphaAnimation);
            _lblApplicationTitle.StartAnimation(alphaAnimation2);

            // Passes the mode from before the toggle to the keypad helper.
            Utilities.Utilities.LaunchKeypad(this, _txtSearch, wasBackgroundWhite);

            // SelectFragment passes false here because it has already set the search button's
            // visibility for the incoming fragment.
            if (shouldChangeButtonVisibility)
            {
                _imgSearch.Visibility = ViewStates.Visible;
                _prgSearchLoadingStatus.Visibility = ViewStates.Gone;
            }

            // Shows the close icon while searching and the search icon otherwise.
            _imgSearch.SetImageResource(!wasBackgroundWhite ? Resource.Drawable.ic_close_white_24dp : Resource.Drawable.ic_search_white_24dp);
            _btnDrawerArrowToggle?.SetColorFilter(wasBackgroundWhite ? _filterDrawerArrowState2 : _filterDrawerArrowState1);

            _currentFragment?.OnSearchModeChanged(!wasBackgroundWhite);
        }

        /// <summary>
        /// Only the items list, the sharing view, the media items and the media video list offer
        /// search. The detail and settings fragments get a hidden, disabled search button.
        /// </summary>
        private bool ShouldShowSearchButton(ControlledViewFragment fragment)
        {
            if (fragment == _mainItemViewFragment) return true;
            if (fragment == _sharedDetailViewFragment) return true;
            if (fragment == _mediaDetailItemsFragment) return true;
            if (fragment == _mediaDetailsVideoListFragment) return true;

            return false;
        }

        /// <summary>
        /// Slide animations are used only when the file detail, the video detail or the media video
        /// list is on either side of the switch. Example: items list to settings switches with no
        /// animation, while items list to video detail slides.
        /// </summary>
        private bool IsAnimationNeededForFragmentSwitch(ControlledViewFragment currentFragment, ControlledViewFragment fragmentToSwitchInto)
        {
            if (currentFragment == _fileItemViewFragment || fragmentToSwitchInto == _fileItemViewFragment) return true;
            if (currentFragment == _videoItemViewFragment || fragmentToSwitchInto == _videoItemViewFragment) return true;
            if (currentFragment == _mediaDetailsVideoListFragment || fragmentToSwitchInto == _mediaDetailsVideoListFragment) return true;

            return false;
        }

        /// <summary>
        /// Shows one fragment and hides all others in a single transaction, after leaving search
        /// mode and setting the search button for the target. The outgoing fragment gets
        /// OnMovedOutOfFragment before the switch, and the new one gets OnMovedIntoFragment once
        /// _currentFragment points to it. reverse selects slide-in-right with slide-out-left;
        /// otherwise slide-in-left with slide-out-right is used. Any exception ends the switch
        /// without being reported.
        /// </summary>
        private void SelectFragment(ControlledViewFragment fragmentToSwitchInto, bool reverse = false)
        {
            // Reselecting the shown fragment changes nothing, not even the search state.
            if (fragmentToSwitchInto == _currentFragment) return;

            try
            {
                bool showSearchButton = ShouldShowSearchButton(fragmentToSwitchInto);

                _prgSearchLoadingStatus.Visibility = ViewStates.Gone;
                _imgSearch.Visibility = showSearchButton ? ViewStates.Visible : ViewStates.Gone;
                _imgSearch.Enabled = _imgSearch.Visibility == ViewStates.Visible;

                ToggleSearchState(false, shouldChangeButtonVisibility: false);
                if (!showSearchButton)
                {
                    ToggleSearchState(false, shouldChangeButtonVisibility: false);
                }

                // This array lists the seven fragments. The same list appears in
                // OnRestoreInstanceState and Timer_OnElapsed, so a new fragment must be added in
                // all three places.
                var allFragments = new ControlledViewFragment[] { _mainItemViewFragment, _fileItemViewFragment, _videoItemViewFragment, _sharedDetailViewFragment, _mediaDetailItemsFragment, _mediaDetailsVideoListFragment, _settingsViewFragment };
                bool isAnimationNeeded = IsAnimationNeededForFragmentSwitch(_currentFragment, fragmentToSwitchInto);

                _currentFragment?.OnMovedOutOfFragment();

                var currentFragmentTransaction = SupportFragmentManager.BeginTransaction();
                if (isAnimationNeeded)
                {
                    if (reverse)
                    {
                        currentFragmentTransaction.SetCustomAnimations(Resource.Animation.dialog_layout_slide_in_right, Resource.Animation.dialog_layout_slide_out_left);
                    }
                    else
                    {
                        currentFragmentTransaction.SetCustomAnimations(Resource.Animation.dialog_layout_slide_in_left, Resource.Animation.dialog_layout_slide_out_right);
                    }
                }

                // Raises the incoming view first and the outgoing one second, so the outgoing view
                // sits above the incoming one while the transaction runs.
                fragmentToSwitchInto.View.BringToFront();
                _currentFragment?.View?.BringToFront();

                foreach (var fragment in allFragments.Where(i => i != fragmentToSwitchInto))
                {
                    currentFragmentTransaction.Hide(fragment);
                }

                currentFragmentTransaction.Show(fragmentToSwitchInto);
                currentFragmentTransaction.Commit();

                _currentFragment = fragmentToSwitchInto;
                _currentFragment?.OnMovedIntoFragment();
            }
            catch { }
        }

        /// <summary>
        /// Checks a drawer row and highlights it in the adapter. The Settings index is ignored, so
        /// the row for the section in use stays checked.
        /// </summary>
        public void SetSelectedDrawerOption(int optionIndex)
        {
            if (optionIndex == (int)PutIoViewType.Settings) return;

            _lstDrawerOptions.SetItemChecked(optionIndex, true);
            _optionsAdapter.SetSelectedOption(optionIndex);
        }

        public void SetCurrentViewType(PutIoViewType viewType)
        {
            _currentViewType = viewType;
        }

        /// <summary>
        /// Applies the cached layout for the requested state, and shows the options dialog only
        /// when it is not already visible. The requested state is stored first, so it is what the
        /// bundle saves.
        /// </summary>
        public void ShowDrawerOptions(DrawerState expectedState)
        {
            _drawerOptions.ApplyDrawerState(DrawerStateCache.GetInstance().GetDrawerState(_currentDrawerState = expectedState));

            if (!_isOptionDrawerVisible)
            {
                _isOptionDrawerVisible = true;

                try
                {
                    // Dismiss may throw if the dialog was never added. That is ignored, so a fresh
                    // Show follows either way.
                    _drawerOptions.Dismiss();
                }
                catch { }

                _drawerOptions.Show(SupportFragmentManager.BeginTransaction(), "DrawerOption");
            }
        }

        /// <summary>
        /// Shows the Cast hint anchored on the route menu item, but only while that item is
        /// visible. The builder marks it single-time.
        /// </summary>
        private void ShowIntroductoryOverlay()
        {
            //one by one introductory overlay instances, so
            // get rid of the last one if it exists.
            _introductoryOverlay?.Remove();

            if (_mediaRouteMenuItem?.IsVisible == true)
            {
                // Posting to the UI thread's message queue makes the overlay build run after the
                // current call returns.
                new Handler().Post(() =>
                {
                    var introductoryOverlayBuilder = new IntroductoryOverlayBuilder(this, _mediaRouteMenuItem);
                    introductoryOverlayBuilder.SetTitleText("Now you can cast videos from your phone. Just press the Cast icon and select your Chromecast.");
                    introductoryOverlayBuilder.SetOnOverlayDismissedListener(this);
                    introductoryOverlayBuilder.SetOverlayColor(Resource.Color.colorPrimary);
                    introductoryOverlayBuilder.SetSingleTime();

                    _introductoryOverlay = introductoryOverlayBuilder.Build();
                    _introductoryOverlay.Show();
                });
            }
        }

        /// <summary>
        /// Looks up a fragment by tag, then falls back to the first fragment of type T held by the
        /// manager. It returns null when neither exists, so callers create a new instance.
        /// </summary>
        private T FindFragment<T>(string tag) where T : global::Android.Support.V4.App.Fragment
        {
            return (SupportFragmentManager.FindFragmentByTag(tag) as T) ?? (SupportFragmentManager.Fragments?.FirstOrDefault(i => i is T) as T);
        }

        /// <summary>
        /// Forwards to the media items fragment, passing a null root directory on unchanged.
        /// </summary>
        public void InitiateMediaScan(Entities.Directory rootDirectory = null)
        {
            _mediaDetailItemsFragment?.AddMediaScanRequest(rootDirectory);
        }

        public void InformScanFrequencyChange(ApplicationSettings.MediaScanFrequency frequency)
        {
            _mediaDetailItemsFragment?.ApplyMediaScanFrequency(frequency, true);
        }

        /// <summary>
        /// Stores the resume point from the video player's result. The position arrives in
        /// milliseconds and becomes StartFrom in seconds, or 0 when the player reports it ended by
        /// playback completion. Example: a position of 95500 with any other end reason gives
        /// StartFrom 95.5, and a missing position gives 0.
        /// </summary>
        private void UpdateLastPlayedPosition(global::Put.Io.Client.Android.Code.Classes.Entities.File file, Intent data)
        {
            var duration = data.GetIntExtra("duration", 0);
            var lastLocation = data.GetIntExtra("position", 0);

            if (data.GetStringExtra("end_by") == "playback_completion")
            {
                file.StartFrom = 0;
            }
            else
            {
                file.StartFrom = lastLocation / 1000d;
            }

            file.UpdateCurrentPosition();
        }

        /// <summary>
        /// In search mode, swaps the search icon for the loading spinner while a search runs.
        /// Outside search mode the toolbar icons are left as they are.
        /// </summary>
        public void SetSearchLoadingStatus(bool isSearching)
        {
            bool currentSearchState = (bool)_mainToolbar.Tag;
            if (currentSearchState)
            {
                _imgSearch.Visibility = isSearching ? ViewStates.Gone : ViewStates.Visible;
                _prgSearchLoadingStatus.Visibility = isSearching ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Sets up the window and layout, initialises the download manager, binds the views,
        /// creates the timers, helpers and dialogs, recovers or creates each fragment, and sets up
        /// Cast when Play Services are present. It then sets up the toolbar and drawer toggle and
        /// finally calls Initialize, which depends on all of the above.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(_currentBundle = bundle);

            // Android requires window features to be requested before SetContentView.
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.lt_main);

            Utilities.Utilities.SetupEverything(this);

            // Initialize XDM ...
            var downloadManagerConfiguration = xdm.DownloadManagerConfiguration.Create(this, this);

            // Attached before the download manager is initialised with a configuration that
            // receives this activity for both of its arguments.
            DownloadCompleteListener.AttachInternalDownloadManagerCallback();
            xdm.DownloadManager.Instance.Initialize(downloadManagerConfiguration);

            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            _mainToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.tbrMain);
            _drawerLayout = FindViewById<global::Android.Support.V4.Widget.DrawerLayout>(Resource.Id.drlDrawer);
            _prgStorage = FindViewById<ProgressBar>(Resource.Id.prgStorage);
            _lblApplicationTitle = FindViewById<TextView>(Resource.Id.lblApplicationTitle);
            _lblStorage = FindViewById<TextView>(Resource.Id.lblStorage);
            _txtSearch = FindViewById<EditText>(Resource.Id.txtSearch);
            _lstDrawerOptions = FindViewById<ListView>(Resource.Id.lstDrawerOptions);
            _btnSearch = FindViewById<RelativeLayout>(Resource.Id.lytSearch);
            _imgSearch = FindViewById<ImageView>(Resource.Id.imgSearch);
            _prgSearchLoadingStatus = FindViewById<ProgressBar>(Resource.Id.prgSearchLoadingStatus);
            _btnLogout = FindViewById<Button>(Resource.Id.btnLogout);
            _btnAbout = FindViewById<ImageView>(Resource.Id.btnAbout);
            _castMiniControllerContainer = FindViewById<ViewStub>(Resource.Id.viewstub_mini_controller);

            Logger.Instance.Log("Creating the timers");

            // 1000 * 10 = 10 000 ms, so both timers tick every ten seconds once they are started.
            _timer = new Timer(1000 * 10);
            _fragmentUpdateTimer = new Timer(1000 * 10);
            _isOptionDrawerVisible = false;
            _filterDrawerArrowState1 = new PorterDuffColorFilter(Color.ParseColor("#755701"), PorterDuff.Mode.SrcIn);
            _filterDrawerArrowState2 = new PorterDuffColorFilter(Color.ParseColor("#000000"), PorterDuff.Mode.SrcIn);
            // Targets this activity's StorageProgress property. The 0 to 50 range is replaced by
            // SetIntValues before each start in Account_OnAccountDetailsReceived.
            _prgressBarAnimator = ObjectAnimator.OfInt(this, "StorageProgress", 0, 50);
            _requestIdAccountSettings = new RequestIdContainer();
            _requestIdTransferCount = new RequestIdListContainer();
            _requestIdFriendRequestCount = new RequestIdListContainer();

            _remoteMediaClientListener = new RemoteMediaClientListener();


            _strStorageDetails = "Awaiting Details...";
            _strLoggedInDetails = "Awaiting Details...";

            // After recreation these lookups return the fragments the fragment manager restored.
            // On a fresh start new instances are made here, and Initialize adds them.
            _mainItemViewFragment = FindFragment<ItemsViewFragment>("MainActivity.ItemsView") ?? new ItemsViewFragment();
            _videoItemViewFragment = FindFragment<VideoDetailViewFragment>("MainActivity.VideoDetail") ?? new VideoDetailViewFragment();
            _fileItemViewFragment = FindFragment<FileDetailViewFragment>("MainActivity.FileDetail") ?? new FileDetailViewFragment();
            _sharedDetailViewFragment = FindFragment<SharedDetailViewFragment>("MainActivity.SharingView") ?? new SharedDetailViewFragment();
            _mediaDetailItemsFragment = FindFragment<MediaDetailItemsFragment>("MainActivity.MediaDetailItems") ?? new MediaDetailItemsFragment();
            _mediaDetailsVideoListFragment = FindFragment<MediaDetailsVideoListFragment>("MainActivity.MediaDetailVideoList") ?? new MediaDetailsVideoListFragment();
            _settingsViewFragment = FindFragment<SettingsViewFragment>("MainActivity.SettingView") ?? new SettingsViewFragment();

            _loadingDialog = FindFragment<LoadingDialog>("WaitForLogoutCleanup") ?? new LoadingDialog();
            _infoDialog = FindFragment<InformDialog>("DefaultInformationDialog") ?? new InformDialog();

            // Looked up by tag only. Four fields share the ConfirmDialog type, so the type
            // fallback in FindFragment could return the wrong dialog.
            _exitApplicationConfirmDialog = SupportFragmentManager.FindFragmentByTag("ExitApplicationConfirmDialog") as ConfirmDialog ?? new ConfirmDialog();
            _openCompletedDownloadConfirmDialog = SupportFragmentManager.FindFragmentByTag("ConfirmOpenCompleteDownloads") as ConfirmDialog ?? new ConfirmDialog();
            // The logout dialog is shown under two tags, one for a user logout and one for a
            // forced re-login, so both are tried.
            _logoutConfirmDialog = SupportFragmentManager.FindFragmentByTag("LogoutFromAppConfirmation") as ConfirmDialog ?? SupportFragmentManager.FindFragmentByTag("NeedsToReloginToApp") as ConfirmDialog ?? new ConfirmDialog();
            _getUpdateConfirmDialog = SupportFragmentManager.FindFragmentByTag("MainActivity.ConfirmGetUpdate") as ConfirmDialog ?? new ConfirmDialog();

            _drawerOptions = FindFragment<DrawerOptions>("DrawerOption") ?? new DrawerOptions();

            Utilities.Utilities.SetContext(this);
            // Without Play Services the mini controller stub is never inflated and _sessionManager
            // stays null. The cast properties and handlers guard against that with
            // null-conditional access.
            if (Utilities.Utilities.IsGooglePlayServicesAvailable(this))
            {
                _castMiniControllerContainer.Inflate();
                _castMiniController = SupportFragmentManager.FindFragmentById(Resource.Id.castMiniController) as CustomMiniControllerFragment;
                SetupMiniControllerStyle(_castMiniController);

                _sessionManager = CastContext.GetSharedInstance(this).SessionManager;
            }

            if (Utilities.Utilities.GetDefaultTypeface() != null)
            {
                Utilities.Utilities.SetDefaultFont(_drawerLayout);
            }

            Window.SetSoftInputMode(SoftInput.AdjustPan);

            SetSupportActionBar(_mainToolbar);

            // The drawer toggle listens to the drawer and, after SyncState, draws the arrow in the
            // toolbar's home position enabled just below.
            _drawerToggle = new CustomActionBarDrawerToggle(this, _drawerLayout, Resource.String.DrawerOpen, Resource.String.DrawerClose);
            _drawerLayout.AddDrawerListener(_drawerToggle);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayShowTitleEnabled(false);

            _drawerToggle.SyncState();
            Initialize();

            InteractibleViewIdentifierHelper.Instance.Register(_btnSearch, "Search Items");
        }

        /// <summary>
        /// Posts a notification whose tap opens the downloaded file through a view intent carrying
        /// its content URI and MIME type. The read-URI flag lets the opening app read that URI.
        /// </summary>
        private void DownloadManager_OnDownloadCompleted(object sender, xdm.DownloadDetails downloadDetails)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetDataAndType(downloadDetails.ContentUri, downloadDetails.MimeType);

            Utilities.Utilities.ShowSimpleNotification(_downloadServiceChannel, "Download Completed", $"The file '{downloadDetails.FileName}' was downloaded. Click on the notification to open the file.", intent);
        }

        /// <summary>
        /// On recreation this runs after OnCreate and OnStart, and reads back each key that
        /// OnSaveInstanceState wrote. A missing key leaves the value set by OnCreate and Initialize
        /// in place. It ends by resetting the search button for the restored fragment and, if
        /// search mode was restored, reapplying the trimmed filter.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            _currentBundle = savedInstanceState;
            if (_currentBundle?.ContainsKey("MainActivity.SelectedFragment") == true)
            {
                // The saved value is a full type name, and the fragment of that type becomes
                // _currentFragment. If no fragment type matches, _currentFragment is left
                // unchanged.
                var selectedFragmentType = Type.GetType(_currentBundle?.GetString("MainActivity.SelectedFragment"));
                var allFragments = new ControlledViewFragment[] { _mainItemViewFragment, _fileItemViewFragment, _videoItemViewFragment, _sharedDetailViewFragment, _mediaDetailItemsFragment, _mediaDetailsVideoListFragment, _settingsViewFragment };

                foreach (ControlledViewFragment fragment in allFragments)
                {
                    if (selectedFragmentType == fragment.GetType())
                    {
                        _currentFragment = fragment;
                        break;
                    }
                }
            }

            if (_currentBundle?.ContainsKey("MainActivity.SearchFilterText") == true)
            {
                string searchFilterText = _currentBundle.GetString("MainActivity.SearchFilterText");

                // The handler is detached while the text is set, so restoring the text does not
                // push a filter. The filter is pushed once at the end of this method instead.
                _txtSearch.TextChanged -= TxtSearch_OnTextChanged;
                _txtSearch.Text = searchFilterText;
                _txtSearch.TextChanged += TxtSearch_OnTextChanged;
            }

            if (_currentBundle?.ContainsKey("MainActivity.CurrentViewType") == true)
            {
                _currentViewType = (PutIoViewType)_currentBundle.GetInt("MainActivity.CurrentViewType");
            }

            if (_currentBundle?.ContainsKey("MainActivity.StorageDetails") == true)
            {
                var strStorageDetails = _currentBundle.GetString("MainActivity.StorageDetails");
                _strStorageDetails = strStorageDetails;
            }

            if (_currentBundle?.ContainsKey("MainActivity.LoggedInDetails") == true)
            {
                var strLoggedInDetails = _currentBundle.GetString("MainActivity.LoggedInDetails");
                _strLoggedInDetails = strLoggedInDetails;

            }

            if (_currentBundle?.ContainsKey("MainActivity.IsShowingStorageDetails") == true)
            {
                _isShowingStorageDetails = _currentBundle.GetBoolean("MainActivity.IsShowingStorageDetails");
                _lblStorage.Text = _isShowingStorageDetails ? _strStorageDetails : _strLoggedInDetails;
            }

            if (_currentBundle?.ContainsKey("MainActivity.IsSearchEnabled") == true)
            {
                var isSearchEnabled = _currentBundle.GetBoolean("MainActivity.IsSearchEnabled");
                if (isSearchEnabled)
                {
                    // Turns search mode back on. If it is already on, the expectedState check
                    // makes this call do nothing.
                    ToggleSearchState(true);
                }
            }

            if (_currentBundle?.ContainsKey("MainActivity.IsDrawerOptionsOpen") == true)
            {
                _isOptionDrawerVisible = _currentBundle.GetBoolean("MainActivity.IsDrawerOptionsOpen");

                // If the options dialog was closed at save time but the fragment manager restored
                // it, it is dismissed here.
                if (!_isOptionDrawerVisible)
                {
                    try
                    {
                        _drawerOptions.Dismiss();
                    }
                    catch { }
                }
            }

            if (_currentBundle?.ContainsKey("MainActivity.DrawerOptionsState") == true)
            {
                _currentDrawerState = (DrawerState)_currentBundle.GetInt("MainActivity.DrawerOptionsState");

                // Reopens the dialog only for a known state that was visible at save time.
                if (_currentDrawerState != DrawerState.Unknown && _isOptionDrawerVisible)
                {
                    ShowDrawerOptions(_currentDrawerState);
                }
            }

            // Restores the app-wide values that SaveInBundle wrote during OnSaveInstanceState.
            AppLifetimeStaticValues.GetInstance().RecoverFromBundle(_currentBundle);

            _prgSearchLoadingStatus.Visibility = ViewStates.Gone;
            _imgSearch.Visibility = ShouldShowSearchButton(_currentFragment) ? ViewStates.Visible : ViewStates.Gone;
            _imgSearch.Enabled = _imgSearch.Visibility == ViewStates.Visible;

            if ((bool)(_mainToolbar?.Tag ?? false))
            {
                _currentFragment?.OnSearchFilterChanged(_txtSearch.Text.Trim());
            }
        }

        /// <summary>
        /// Writes every key that OnRestoreInstanceState reads, then stops the account polling
        /// timer, which OnStart and OnResume start again.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Saves the full type name of the shown fragment, which restore compares against each
            // fragment's type.
            outState.PutString("MainActivity.SelectedFragment", _currentFragment.GetType().FullName);
            outState.PutString("MainActivity.SearchFilterText", _txtSearch.Text);
            outState.PutInt("MainActivity.CurrentViewType", (int)_currentViewType);
            outState.PutString("MainActivity.StorageDetails", _strStorageDetails);
            outState.PutString("MainActivity.LoggedInDetails", _strLoggedInDetails);
            outState.PutBoolean("MainActivity.IsShowingStorageDetails", _isShowingStorageDetails);
            outState.PutBoolean("MainActivity.IsSearchEnabled", (bool)(_mainToolbar?.Tag ?? false));
            outState.PutBoolean("MainActivity.IsDrawerOptionsOpen", _isOptionDrawerVisible);

            // The drawer state is written only when the options fragment has one, so restore does
            // not reopen the dialog otherwise.
            if (_drawerOptions?.DrawerState?.State != null)
                outState.PutInt("MainActivity.DrawerOptionsState", (int)_drawerOptions.DrawerState.State);

            AppLifetimeStaticValues.GetInstance().SaveInBundle(outState);

            StopUpdateTimer();
        }

        /// <summary>
        /// Finds the toolbar's drawer arrow and colours it. Only when Play Services are available
        /// does it inflate the menu with the Cast route item and style the route button for the
        /// current search mode. Returning true shows the menu even when the Cast item is skipped.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            _btnDrawerArrowToggle = Utilities.Utilities.GetDrawerArrowToggleButton(_mainToolbar);
            _btnDrawerArrowToggle?.SetColorFilter(_filterDrawerArrowState1);

            _txtSearch.Background.SetColorFilter(_filterDrawerArrowState1);

            base.OnCreateOptionsMenu(menu);

            if (!Utilities.Utilities.IsGooglePlayServicesAvailable(this))
            {
                return true;
            }

            MenuInflater.Inflate(Resource.Menu.include_main_options_menu, menu);
            var mediaRouteMenuItem = _mediaRouteMenuItem = CastButtonFactory.SetUpMediaRouteButton(ApplicationContext, menu, Resource.Id.media_route_menu_item);
            var mediaRouteButton = _mediaRouteButton = mediaRouteMenuItem?.ActionView as global::Android.Support.V7.App.MediaRouteButton;

            if (mediaRouteButton == null)
            {
                return true;
            }

            // CustomMediaRouteDialogFactory supplies the dialogs opened from the route button.
            _mediaRouteButton.DialogFactory = new CustomMediaRouteDialogFactory();
            // The Tag is read as a nullable bool with false as fallback: white while searching,
            // the primary colour otherwise.
            UpdateMediaRouteButtonStyle(_mediaRouteButton, ((bool?)_mainToolbar.Tag ?? false) ? Resource.Color.White : Resource.Color.colorPrimary);

            return true;
        }

        /// <summary>
        /// Any toolbar item tap first leaves search mode, then lets the drawer toggle open or close
        /// the drawer for the home item.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            ToggleSearchState(false);

            _drawerToggle.OnOptionsItemSelected(item);
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Handles back in priority order: close an open drawer, leave search mode, return from a
        /// detail or settings screen to the section in _currentViewType, return from the media
        /// video list to the media items, let the current fragment consume the press, and only then
        /// ask whether to exit.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                if (_drawerLayout?.IsDrawerOpen((int)GravityFlags.Start) == true)
                {
                    _drawerLayout?.CloseDrawers();
                    return;
                }

                // Without these views and fragments nothing can be routed, so the press is
                // ignored.
                if (_mainToolbar == null || _videoItemViewFragment == null || _fileItemViewFragment == null || _mediaDetailsVideoListFragment == null)
                {
                    return;
                }

                if (_mainToolbar.Tag == null)
                {
                    _mainToolbar.Tag = false;
                }

                if ((bool)_mainToolbar.Tag)
                {
                    ToggleSearchState(shouldChangeButtonVisibility: true);
                    return;
                }

                if (_videoItemViewFragment.IsVisible || _fileItemViewFragment.IsVisible || _settingsViewFragment.IsVisible)
                {
                    // When settings is shown, isViewingFiles is false and the file fetched next is
                    // not used.
                    bool isViewingFiles = _currentFragment == _videoItemViewFragment || _currentFragment == _fileItemViewFragment;
                    var file = _currentFragment == _videoItemViewFragment ? _videoItemViewFragment.GetVideoFile() :
                        _fileItemViewFragment.GetFile();

                    int selectedViewTypeInt = (int)_currentViewType;
                    // Example: a video opened while in Transfers returns to the items list with
                    // Files checked, because a file or video detail always goes back to Files.
                    // Leaving settings while in Transfers keeps Transfers.
                    if (_currentViewType == PutIoViewType.File ||
                        _currentViewType == PutIoViewType.Transfers ||
                        _currentViewType == PutIoViewType.Uploads ||
                        _currentViewType == PutIoViewType.Downloads ||
                        _currentViewType == PutIoViewType.Trash)
                    {
                        _currentViewType = isViewingFiles ? PutIoViewType.File : (PutIoViewType)selectedViewTypeInt;

                        SelectFragment(_mainItemViewFragment, true);
                        SetSelectedDrawerOption((int)_currentViewType);
                    }
                    else if (_currentViewType == PutIoViewType.Shares)
                    {
                        SelectFragment(_sharedDetailViewFragment, true);
                        SetSelectedDrawerOption(selectedViewTypeInt);
                    }
                    else if (_currentViewType == PutIoViewType.Media)
                    {
                        if (_settingsViewFragment.IsVisible)
                        {
                            SelectFragment(_mediaDetailItemsFragment, true);
                            SetSelectedDrawerOption(selectedViewTypeInt);
                        }
                        else
                        {
                            // In the media section, a detail screen returns to the media video
                            // list or to the media items, depending on the video's media details.
                            VideoDetailViewFragment_OnMediaParentDirectoryRequested();
                        }
                    }

                    // Returning from a file or video detail reopens the folder that holds it: the
                    // cached directory with the file's ParentId, or else a new Directory with that
                    // id (0 when the id is absent).
                    if (_currentViewType != PutIoViewType.Media && isViewingFiles)
                    {
                        var container = FileCache.GetInstance();
                        var directory = (Entities.Directory)container.Find(file?.ParentId ?? 0) ?? new Entities.Directory(file?.ParentId ?? 0);

                        _mainItemViewFragment?.ShowFolder(directory);
                    }
                    return;
                }
                else if (_mediaDetailsVideoListFragment.IsVisible && _currentViewType == PutIoViewType.Media)
                {
                    SelectFragment(_mediaDetailItemsFragment, true);
                    SetSelectedDrawerOption((int)PutIoViewType.Media);
                    return;
                }
                else if (_currentFragment?.OnBackButtonPressed() == true)
                {
                    return;
                }

                // No earlier step took the press, so the exit dialog is shown. Its second button
                // finishes the activity.
                _exitApplicationConfirmDialog?.SetMessage("Want to exit ?");
                _exitApplicationConfirmDialog?.SetButton1Text("CANCEL");
                _exitApplicationConfirmDialog?.SetButton2Text("OKAY");
                _exitApplicationConfirmDialog?.Show(SupportFragmentManager, "ExitApplicationConfirmDialog");
            }
            catch (Exception ex)
            {
                // Logs the failure's type, message and stack trace to Crashlytics, then throws a
                // new exception carrying the original message, so the failure is not swallowed.
                global::Crashlytics.Crashlytics.Log($"Unexpected exception caught. " +
                                                         $"These are the exception details [" +
                                                         $"Exception.Type='{ex.GetType().FullName}', " +
                                                         $"Exception.Message='{ex.Message}', " +
                                                         $"ExceptionStackTrace='{ex.StackTrace}'");
                throw new Exception("DummyException, which was thrown to record the actual exception ! (Exception='" + ex.Message + "')");
            }
        }

        /// <summary>
        /// Handles two kinds of result: the video player's playback result, which updates the
        /// resume position, and folder-picker results for pending storage-permission requests.
        /// Exceptions from either path are ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                if (requestCode == Constants.CODE_PlayUsingVideoPlayer)
                {
                    if (resultCode != Result.Ok)
                        return;

                    // Only streams from the files API carry the file id in the path.
                    if (!data.DataString.Contains("https://api.put.io/v2/files/"))
                        return;

                    // Nothing is stored when both remember-place settings are off.
                    if (!ApplicationSettings.GetInstance().RememberCurrentPlace && !ApplicationSettings.GetInstance().RememberCurrentPlaceForAudioFiles)
                        return;

                    var selectedFileId = int.Parse(data.DataString.Split('/')[5]);
                    var selectedFile = Utilities.Caches.FileCache.GetInstance().Find(selectedFileId);

                    // Each file type honours its own setting: videos use RememberCurrentPlace, and
                    // audio files use RememberCurrentPlaceForAudioFiles.
                    if (selectedFile is Video video)
                    {
                        if (ApplicationSettings.GetInstance().RememberCurrentPlace)
                        {
                            UpdateLastPlayedPosition(video, data);
                        }
                    }
                    else if (selectedFile is AudioFile audioFile)
                    {
                        if (ApplicationSettings.GetInstance().RememberCurrentPlaceForAudioFiles)
                        {
                            UpdateLastPlayedPosition(audioFile, data);
                        }
                    }
                }
                else if (_storagePermissionRequests.TryGetValue(requestCode, out xdm.StoragePermissionsHandler.StoragePermissionsDetail.Request request))
                {
                    if (resultCode == Result.Ok)
                    {
                        // Taking the persistable URI permission keeps write access to the picked
                        // folder after the app restarts. The folder is then handed to the waiting
                        // request as a DocumentFile.
                        ContentResolver.TakePersistableUriPermission(data.Data, ActivityFlags.GrantWriteUriPermission);
                        var documentFile = DocumentFile.FromTreeUri(this, data.Data);
                        request.AcceptRequest(documentFile);
                    }
                    else
                    {
                        // Any result other than OK, including a cancelled picker, rejects the
                        // request.
                        request.RejectRequest();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Shared Elapsed handler for both timers. OnResume also calls it directly with a null
        /// event argument to run both branches at once. System.Timers raises Elapsed on a
        /// thread-pool thread, and the model event handlers that update views switch to the UI
        /// thread themselves.
        /// </summary>
        private void Timer_OnElapsed(object sender, ElapsedEventArgs e)
        {
            if (sender == _timer)
            {
                Logger.Instance.Log("Account/TransferCount/Friend Details update timer called.");

                Account.GetAccountDetails(_requestIdAccountSettings);
                TransferCount.GetDetails(_requestIdTransferCount);
                global::Put.Io.Client.Android.Code.Classes.Entities.Friend.GetWaitingRequests(_requestIdFriendRequestCount);
                global::Put.Io.Client.Android.Code.Classes.Entities.Friend.GetAllFriends(_requestIdFriendRequestCount);

                // Runs on every account tick. CheckForUpdates decides whether the updater service
                // is actually asked.
                CheckForUpdates();
            }
            else if (sender == _fragmentUpdateTimer)
            {
                Logger.Instance.Log("Fragment update timer caller.");

                _currentFragment?.OnTimerElapsed();

                // Each hidden fragment ticks inside its own try, so one failing fragment does not
                // stop the rest.
                var allFragments = new ControlledViewFragment[] { _mainItemViewFragment, _fileItemViewFragment, _videoItemViewFragment, _sharedDetailViewFragment, _mediaDetailItemsFragment, _mediaDetailsVideoListFragment, _settingsViewFragment };
                foreach (var fragment in allFragments)
                {
                    try
                    {
                        if (fragment != _currentFragment && fragment != null)
                        {
                            fragment.OnBackgroundTimerElapsed();
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Switches the footer label between the storage text and the login text, and fades it in
        /// over 500 ms.
        /// </summary>
        private void PrgStorage_OnClick(object sender, EventArgs eventArgs)
        {
            _isShowingStorageDetails = !_isShowingStorageDetails;

            _lblStorage.Alpha = 0f;
            _lblStorage.Text = _isShowingStorageDetails ? _strStorageDetails : _strLoggedInDetails;

            ViewCompat.Animate(_lblStorage).Alpha(1.0f).WithLayer().SetDuration(500).SetInterpolator(new DecelerateInterpolator()).Start();
        }

        /// <summary>
        /// Every edit pushes the trimmed text to the shown fragment as its filter.
        /// </summary>
        private void TxtSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _currentFragment?.OnSearchFilterChanged(_txtSearch.Text.Trim());
        }

        private void BtnLogout_Click(object sender, EventArgs e)
        {
            // Shown under the tag that OnCreate uses when recovering _logoutConfirmDialog.
            Utilities.Utilities.ShowConfirm(this, _logoutConfirmDialog, "Are you sure you want to logout ?", "LogoutFromAppConfirmation", "YES", "NO");
        }

        private void BtnAbout_OnClick(object sender, EventArgs eventArgs)
        {
            StartActivity(new Intent(Application.Context, typeof(About)));
        }

        /// <summary>
        /// Button1 (CANCEL) and back dismiss the dialog. Button2 (OKAY) finishes the activity.
        /// </summary>
        private void ExitApplicationConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult selectedOption)
        {
            switch (selectedOption)
            {
                case ConfirmDialog.DialogResult.Button1:
                case ConfirmDialog.DialogResult.BackButton:
                    _exitApplicationConfirmDialog.Dismiss();
                    break;

                case ConfirmDialog.DialogResult.Button2:
                    Finish();
                    break;
            }
        }

        /// <summary>
        /// Declining or backing out restarts the account timer, which a permission-denied result
        /// stops before showing this dialog under its re-login tag. Confirming shows a loading
        /// dialog, clears the saved name, token and caches on a pool thread, then dismisses both
        /// dialogs and restarts the app on the UI thread.
        /// </summary>
        private void LogoutConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult selectedOption)
        {
            switch (selectedOption)
            {
                case ConfirmDialog.DialogResult.Button1:
                case ConfirmDialog.DialogResult.BackButton:
                    {
                        ResetUpdateTimer();
                        _logoutConfirmDialog.Dismiss();
                        break;
                    }

                case ConfirmDialog.DialogResult.Button2:
                    {
                        var displayMetrics = Resources.DisplayMetrics;
                        _loadingDialog.SetTitle("Logging you out...");
                        _loadingDialog.SetContent("Please wait while we clean up the mess we made...");
                        _loadingDialog.Show(this.SupportFragmentManager, "WaitForLogoutCleanup");
                        // Example: a 1080-pixel-wide screen gives 6 * 1080 / 7 = 925 pixels with
                        // integer division. The height wraps its content.
                        _loadingDialog.SetSize((6 * displayMetrics.WidthPixels / 7), WindowManagerLayoutParams.WrapContent);

                        // Cleanup runs on a pool thread so that file and cache work does not hold
                        // up the UI. The dialog and restart steps return through RunOnUiThread.
                        System.Threading.ThreadPool.QueueUserWorkItem(obj =>
                        {
                            // Erase access_token file
                            Utilities.Utilities.RemovePreferredName();
                            Utilities.Utilities.RemoveUserToken(this);

                            // Clear our cache ...
                            CacheUtilities.CleanupEverything();

                            // Reset Everything before launching login activity
                            RunOnUiThread(() =>
                            {
                                _logoutConfirmDialog.Dismiss();

                                try
                                {
                                    // The loading dialog may already be gone, and a failed dismiss
                                    // must not prevent the restart.
                                    _loadingDialog.Dismiss();
                                }
                                catch
                                {
                                }

                                Utilities.Utilities.Restart(this);
                            });
                        });
                        break;
                    }
            }
        }

        /// <summary>
        /// Both answers consume the pending download details, so the next OnDownloadsCompleted
        /// counts only newer ones. Only Button2 (YES) opens the files.
        /// </summary>
        private void OpenCompletedDownloadConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult selectedOption)
        {
            switch (selectedOption)
            {
                case ConfirmDialog.DialogResult.Button1:
                case ConfirmDialog.DialogResult.BackButton:
                    DownloadCompleteListener.ConsumeDownloadDetails();
                    _openCompletedDownloadConfirmDialog.Dismiss();
                    break;

                case ConfirmDialog.DialogResult.Button2:
                    _openCompletedDownloadConfirmDialog.Dismiss();

                    var downloadDetails = DownloadCompleteListener.ConsumeDownloadDetails();
                    if (downloadDetails.Any())
                    {
                        foreach (var detail in downloadDetails)
                        {
                            // Entries that came from the download manager reopen through it.
                            // Entries with only a content URI open through a view intent with
                            // their MIME type.
                            if (detail.DownloadDetails != null)
                            {
                                xdm.DownloadManager.Instance.OpenFile(detail.DownloadDetails);
                            }
                            else if (detail.DownloadedContentUri != null)
                            {
                                Utilities.Utilities.TriggerOpenFileIntent(ApplicationContext, detail.DownloadedContentUri, detail.DownloadedFileMimeType);
                            }
                        }
                    }
                    break;
            }
        }

        private void GetUpdateConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult selectedOption)
        {
            // The dialog closes on any answer, and only Button2 (Yes) opens the store page.
            _getUpdateConfirmDialog.Dismiss();

            if (selectedOption == ConfirmDialog.DialogResult.Button2)
            {
                try
                {
                    // The market scheme opens the store app. If no app handles it,
                    // ActivityNotFoundException falls back to the web page for the same package
                    // name.
                    StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse($"market://details?id={this.PackageName}")));
                }
                catch (ActivityNotFoundException)
                {
                    StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse($"https://play.google.com/store/apps/details?id={this.PackageName}")));
                }
            }
        }

        /// <summary>
        /// SelectFragment and OnRestoreInstanceState disable the button for fragments without
        /// search, so clicks on it then do nothing.
        /// </summary>
        private void ImgSearch_OnClick(object sender, EventArgs e)
        {
            if (!_imgSearch.Enabled)
                return;

            ToggleSearchState(shouldChangeButtonVisibility: true);
        }

        private void DrawerLayout_OnDrawerOpened(object sender, global::Android.Support.V4.Widget.DrawerLayout.DrawerOpenedEventArgs drawerOpenedEventArgs)
        {
            _currentFragment?.OnDrawerOpenStateChanged(true);
        }

        private void DrawerLayout_OnDrawerClosed(object sender, global::Android.Support.V4.Widget.DrawerLayout.DrawerClosedEventArgs drawerClosedEventArgs)
        {
            _currentFragment?.OnDrawerOpenStateChanged(false);
        }

        /// <summary>
        /// When the drawer starts sliding from closed, the fragment is told it is open and search
        /// mode is left, before DrawerOpened fires.
        /// </summary>
        private void DrawerLayout_OnDrawerSlide(object sender, global::Android.Support.V4.Widget.DrawerLayout.DrawerSlideEventArgs drawerSlideEventArgs)
        {
            if (!_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
            {
                _currentFragment?.OnDrawerOpenStateChanged(true);
                if ((bool)(_mainToolbar?.Tag ?? false))
                {
                    ToggleSearchState(shouldChangeButtonVisibility: true);
                }
            }
        }

        /// <summary>
        /// Routes a file picked from the items list to a detail screen: videos go to the video
        /// detail, and everything else goes to the file detail. The fragment is switched before the
        /// file is set, and search mode is left afterwards. The mini controller's thumbnail click
        /// also comes through here.
        /// </summary>
        private void MainItemViewFragment_OnSpecialFileSelected(object sender, File file)
        {
            // We need to give special treatment to FileDetail views and Video DetailDetail views...
            if (file is Video video)
            {
                SelectFragment(_videoItemViewFragment);
                _videoItemViewFragment.SetVideoFile(video);
            }
            else
            {
                SelectFragment(_fileItemViewFragment);
                _fileItemViewFragment.SetFile(file);
            }

            if ((bool)(_mainToolbar?.Tag ?? false))
            {
                ToggleSearchState(shouldChangeButtonVisibility: true);
            }
        }

        private void FileItemViewFragment_OnSpecialFileSelected(object sender, File file)
        {
            // Within the file detail, only audio files replace the shown file; other types are
            // ignored.
            if (file is AudioFile audioFile)
            {
                _fileItemViewFragment.SetFile(audioFile);
            }
        }

        private void VideoItemViewFragment_OnSpecialFileSelected(object sender, File file)
        {
            // Within the video detail, only videos replace the shown file.
            if (file is Video video)
            {
                _videoItemViewFragment.SetVideoFile(video);
            }
        }

        private void DrawerOptions_OnDismissed(object sender, EventArgs eventArgs)
        {
            _isOptionDrawerVisible = false;
            _currentFragment?.OnOptionDrawerDismissed();
        }

        private void DrawerOptions_OnShown(object sender, EventArgs eventArgs)
        {
            _isOptionDrawerVisible = true;
            _currentFragment?.OnOptionDrawerShown();
        }

        /// <summary>
        /// Shared by the video and file detail fragments. The directory argument is used only
        /// outside the media section, where the items list opens it with Files checked.
        /// </summary>
        private void VideoItemViewFragment_OnParentDirectoryRequested(object sender, Entities.Directory directory)
        {
            if (_currentViewType == PutIoViewType.Media)
            {
                Logger.Instance.Log("Parent Media Detail Requested.");
                VideoDetailViewFragment_OnMediaParentDirectoryRequested();
            }
            else
            {
                Logger.Instance.Log("Parent Directory Requested.");
                SelectFragment(_mainItemViewFragment, true);

                SetSelectedDrawerOption((int)PutIoViewType.File);
                _mainItemViewFragment.ShowFolder(directory);
            }
        }

        /// <summary>
        /// Loads a video on the Cast receiver on the UI thread. It builds movie metadata from the
        /// file and its parent folder, adds subtitle tracks when a default subtitle is given, and
        /// starts playback at the saved position.
        /// </summary>
        private void VideoItemViewFragment_OnVideoDetailsReceivedForCasting(VideoDetailViewFragment sender, Video video, string videoStreamLink, string videoContentType, Subtitle defaultSubtitle)
        {
            RunOnUiThread(() =>
            {
                var activeTrackIds = new long[] { };
                var mediaMetaData = new MediaMetadata(MediaMetadata.MediaTypeMovie);

                var fileCache = FileCache.GetInstance();

                // long.MaxValue is the lookup id when ParentId is null. When Find returns nothing,
                // the labels fall back to the fixed app name.
                var movieStudio = fileCache.Find(video.ParentId ?? long.MaxValue);
                mediaMetaData.PutString(MediaMetadata.KeyTitle, video.FileName);
                mediaMetaData.PutString(MediaMetadata.KeySeriesTitle, movieStudio?.FileName ?? "Client for Put.io");
                mediaMetaData.PutString(MediaMetadata.KeySubtitle, movieStudio?.FileName ?? "Client for Put.io");
                mediaMetaData.PutString("movie_meta_data.custom_media_item_id", (video.Id ?? 0).ToString());
                mediaMetaData.AddImage(new global::Android.Gms.Common.Images.WebImage(global::Android.Net.Uri.Parse(video.IconLocation)));
                mediaMetaData.AddImage(new global::Android.Gms.Common.Images.WebImage(global::Android.Net.Uri.Parse(video.ScreenshotLocation)));

                var builder = new MediaInfo.Builder(videoStreamLink);
                builder.SetStreamType(MediaInfo.StreamTypeBuffered);
                builder.SetContentType(videoContentType);
                builder.SetMetadata(mediaMetaData);

                // Subtitle tracks, their style and the active track are set only when a default
                // subtitle exists. Otherwise activeTrackIds stays empty and no text track is
                // active.
                if (defaultSubtitle != null)
                {
                    var mediaTracks = new List<MediaTrack>();
                    int index = 0;
                    foreach (var subtitle in video.GetSubtitles())
                    {
                        // Track ids are the list positions 0, 1, 2 and so on. Example: with three
                        // subtitles where the second has the default key, activeTrackIds becomes
                        // {1}.
                        var mediaTrackBuilder = new MediaTrack.Builder(index, MediaTrack.TypeText);

                        // Each track points at the files API subtitle endpoint in WebVTT format,
                        // with the user token in the query so the receiver can fetch it.
                        var subtitleString = $"https://api.put.io/v2/files/{video.Id}/subtitles/{subtitle.Key}?format=webvtt&oauth_token=" + Utilities.Utilities.GetUserToken(null);
                        mediaTrackBuilder.SetContentId(subtitleString);
                        mediaTrackBuilder.SetSubtype(MediaTrack.SubtypeCaptions);
                        mediaTrackBuilder.SetName(subtitle.Name);
                        mediaTrackBuilder.SetContentType("text/vtt");
                        mediaTrackBuilder.SetLanguage(subtitle.Language);

                        if (defaultSubtitle?.Key == subtitle.Key)
                        {
                            activeTrackIds = new long[] { index };
                        }

                        index++;
                        mediaTracks.Add(mediaTrackBuilder.Build());
                    }

                    builder.SetMediaTracks(mediaTracks);

                    // Subtitle colours and scale come from the Chromecast settings, while the
                    // remaining style fields are fixed.
                    var applicationSettings = ApplicationSettings.GetInstance();
                    var textTrackStyle = new TextTrackStyle();
                    textTrackStyle.BackgroundColor = applicationSettings.ChromecastSettingsSubtitleBackgroundColor;
                    textTrackStyle.FontScale = (float)applicationSettings.ChromecastSettingsSubtitleFontScale;
                    textTrackStyle.ForegroundColor = applicationSettings.ChromecastSettingsSubtitleForegroundColor;
                    textTrackStyle.EdgeType = TextTrackStyle.EdgeTypeNone;
                    textTrackStyle.FontGenericFamily = TextTrackStyle.FontFamilySansSerif;
                    textTrackStyle.FontStyle = TextTrackStyle.FontStyleNormal;
                    textTrackStyle.WindowCornerRadius = 10;
                    textTrackStyle.WindowType = TextTrackStyle.WindowTypeRounded;
                    builder.SetTextTrackStyle(textTrackStyle);
                }

                var mediaInfo = builder.Build();
                var remoteMediaClient = _sessionManager.CurrentCastSession.RemoteMediaClient;
                // Registered before Load so that the first status update after loading reaches
                // RemoteMediaClientListener_OnStatusUpdatedEvent, which then unregisters it.
                remoteMediaClient.RegisterCallback(_remoteMediaClientListener);

                var savedLastPosition = ApplicationSettings.GetInstance().RememberCurrentPlace;
                // StartFrom is in seconds and may be fractional; the cast to long truncates it
                // before the conversion to milliseconds. Example: 12.7 s gives 12 * 1000 = 12000
                // ms. With RememberCurrentPlace off or no StartFrom, playback starts at 0.
                var lastPosition = (long)(savedLastPosition ? video.StartFrom ?? 0 : 0) * 1000;
                var movieMetaData = Utilities.Utilities.CreateMediaFileMetaData(video);
                var mediaLoadOptions = new MediaLoadOptions.Builder().SetAutoplay(true).SetPlayPosition(lastPosition).SetActiveTrackIds(activeTrackIds).SetCustomData(movieMetaData).Build();

                remoteMediaClient.Load(mediaInfo, mediaLoadOptions);
            });
        }

        /// <summary>
        /// In the media section, returns from a video to its media video list when its media
        /// details list files, and otherwise to the media items. Media stays checked either way.
        /// </summary>
        private void VideoDetailViewFragment_OnMediaParentDirectoryRequested()
        {
            var videoFile = _videoItemViewFragment.GetVideoFile();
            if (videoFile?.MediaDetails != null && videoFile.MediaDetails.MediaFiles.Any())
            {
                SelectFragment(_mediaDetailsVideoListFragment, true);
                SetSelectedDrawerOption((int)PutIoViewType.Media);
                _mediaDetailsVideoListFragment.SetItem(videoFile.MediaDetails);
            }
            else
            {
                SelectFragment(_mediaDetailItemsFragment, true);
                SetSelectedDrawerOption((int)PutIoViewType.Media);
            }
        }

        /// <summary>
        /// Loads an audio file on the Cast receiver as a music track on the UI thread. It uses the
        /// parent folder name for the series, subtitle, album and artist fields, adds fixed
        /// background images, and starts at the saved position.
        /// </summary>
        private void FileItemViewFragment_OnAudioDetailsReceivedForCasting(FileDetailViewFragment sender, File audioFile, string streamLink, string contentType)
        {
            RunOnUiThread(() =>
            {
                var activeTrackIds = new long[] { };
                var mediaMetaData = new MediaMetadata(MediaMetadata.MediaTypeMusicTrack);

                var fileCache = FileCache.GetInstance();

                var movieStudio = fileCache.Find(audioFile.ParentId ?? long.MaxValue);
                mediaMetaData.PutString(MediaMetadata.KeyTitle, audioFile.FileName);
                mediaMetaData.PutString(MediaMetadata.KeySeriesTitle, movieStudio?.FileName ?? "Client for Put.io");
                mediaMetaData.PutString(MediaMetadata.KeySubtitle, movieStudio?.FileName ?? "Client for Put.io");
                mediaMetaData.PutString(MediaMetadata.KeyAlbumTitle, movieStudio?.FileName ?? "Client for Put.io");
                mediaMetaData.PutString(MediaMetadata.KeyAlbumArtist, movieStudio?.FileName ?? "Client for Put.io");
                mediaMetaData.PutString("movie_meta_data.custom_media_item_id", (audioFile.Id ?? 0).ToString());
                mediaMetaData.AddImage(new global::Android.Gms.Common.Images.WebImage(global::Android.Net.Uri.Parse("https://media.example/clientforputio/images/app_audio_cast_background_1.png")));
                mediaMetaData.AddImage(new global::Android.Gms.Common.Images.WebImage(global::Android.Net.Uri.Parse("https://media.example/clientforputio/images/app_audio_cast_background_1.png")));

                var builder = new MediaInfo.Builder(streamLink);
                builder.SetStreamType(MediaInfo.StreamTypeBuffered);
                builder.SetContentType(audioFile.ContentType);
                builder.SetMetadata(mediaMetaData);

                var mediaInfo = builder.Build();
                var remoteMediaClient = _sessionManager.CurrentCastSession.RemoteMediaClient;
                remoteMediaClient.RegisterCallback(_remoteMediaClientListener);

                var savedLastPosition = ApplicationSettings.GetInstance().RememberCurrentPlaceForAudioFiles;
                // Same conversion as for videos: whole seconds of StartFrom times 1000, or 0 when
                // RememberCurrentPlaceForAudioFiles is off.
                var lastPosition = (long)(savedLastPosition ? audioFile.StartFrom ?? 0 : 0) * 1000;
                var movieMetaData = Utilities.Utilities.CreateMediaFileMetaData(audioFile);
                var mediaLoadOptions = new MediaLoadOptions.Builder().SetAutoplay(true).SetPlayPosition(lastPosition).SetActiveTrackIds(activeTrackIds).SetCustomData(movieMetaData).Build();

                remoteMediaClient.Load(mediaInfo, mediaLoadOptions);
            });
        }

        /// <summary>
        /// Leaves search mode before showing the video list for the chosen media entry.
        /// </summary>
        private void MediaDetailItemsFragment_OnMediaDetailItemChosen(object sender, MediaDetails item)
        {
            ToggleSearchState(false);

            SelectFragment(_mediaDetailsVideoListFragment);
            _mediaDetailsVideoListFragment.SetItem(item);
        }

        private void MediaDetailItemsFragment_OnRecentMediaItemSelected(object sender, RecentlyPlayedMedia item)
        {
            // Both the file and its media details are required; otherwise the selection is
            // ignored.
            if (item?.File == null || item?.MediaDetails == null)
            {
                return;
            }

            SelectFragment(_videoItemViewFragment);
            _videoItemViewFragment.SetVideoFile(item.File);
        }

        private void MediaDetailsVideoListFragment_OnFileSelected(MediaDetailsVideoListFragment sender, MediaDetails mediaDetails, Video selectedVideo)
        {
            if (selectedVideo == null)
                return;

            SelectFragment(_videoItemViewFragment);
            _videoItemViewFragment.SetVideoFile(selectedVideo);
        }

        /// <summary>
        /// Opens the detail screen for the item now casting, found through the file id in the
        /// remote item's metadata and the file cache. Only videos and audio files are opened, and
        /// the route button is restyled afterwards.
        /// </summary>
        private void MiniControllerFragment_OnFileDetailNavigationViewClicked(object sender, EventArgs e)
        {
            if (Utilities.Utilities.GetFileIdFromMediaItemMetaData(_sessionManager?.CurrentCastSession?.RemoteMediaClient?.CurrentItem, out var fileId))
            {
                var file = FileCache.GetInstance().Find(fileId);
                if (file is Video video)
                {
                    MainItemViewFragment_OnSpecialFileSelected(_mainItemViewFragment, video);
                }
                else if (file is AudioFile audioFile)
                {
                    MainItemViewFragment_OnSpecialFileSelected(_mainItemViewFragment, audioFile);
                }

                UpdateMediaRouteButtonStyle(_mediaRouteButton, ((bool?)_mainToolbar.Tag ?? false) ? Resource.Color.White : Resource.Color.colorPrimary);
            }
        }

        private void MiniControllerFragment_OnFileDetailNavigationViewLongClicked(object sender, EventArgs e)
        {
            Utilities.Utilities.ShowToast(ApplicationContext, "Click the thumbnail to visit the file.", ToastLength.Long);
        }

        /// <summary>
        /// Handles drawer row taps. Feedback opens email and restores the previous check. Sharing,
        /// Movies &amp; TV Shows and Settings switch directly, and the remaining rows go through
        /// the current fragment first. Positions are cast to PutIoViewType, so row order and enum
        /// values must agree.
        /// </summary>
        private void LstDrawerOptions_OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (e.Position == 8) // Feedback option chosen...
            {
                Logger.Instance.Log("Moving to feedback system.");

                Utilities.Utilities.OpenFeedbackEmail(this);

                // Feedback is not a section, so the previously chosen row is checked again.
                _lstDrawerOptions.SetItemChecked(_currentDrawerOption, true);
                _optionsAdapter.SetSelectedOption(_currentDrawerOption);
                _drawerLayout.CloseDrawers();
                return;
            }

            var previousSelectedOption = _currentDrawerOption;
            _currentDrawerOption = e.Position;

            var viewType = (PutIoViewType)_currentDrawerOption;
            // Settings is not a section to return to, so _currentViewType keeps the previous
            // section, and back from settings goes there.
            if (viewType != PutIoViewType.Settings)
            {
                _currentViewType = viewType;
            }

            _lstDrawerOptions.SetItemChecked(e.Position, true);
            _optionsAdapter.SetSelectedOption(e.Position);

            if (e.Position == (int)PutIoViewType.Shares)
            {
                SelectFragment(_sharedDetailViewFragment);
                _currentFragment.OnDrawerItemSelected(_lstDrawerOptions, e.Position);
            }
            else if (e.Position == (int)PutIoViewType.Media)
            {
                SelectFragment(_mediaDetailItemsFragment);
                _currentFragment.OnDrawerItemSelected(_lstDrawerOptions, e.Position);
            }
            else if (e.Position == (int)PutIoViewType.Settings)
            {
                SelectFragment(_settingsViewFragment);
                _currentFragment.OnDrawerItemSelected(_lstDrawerOptions, e.Position);
            }
            else
            {
                // The current fragment sees the selection first, and a true result blocks the
                // switch. Example: if the visible current fragment returns true, the previous row
                // is checked again and the shown fragment stays. A false or null result shows the
                // items list and forwards the selection to it.
                var isCompatibleForNavigation = !(_currentFragment?.OnDrawerItemSelected(_lstDrawerOptions, e.Position) ?? false);
                if (_currentFragment?.IsVisible == true)
                {
                    if (isCompatibleForNavigation)
                    {
                        SelectFragment(_mainItemViewFragment, true);
                        _currentFragment.OnDrawerItemSelected(_lstDrawerOptions, e.Position);
                    }
                    else
                    {
                        SetSelectedDrawerOption(_currentDrawerOption = previousSelectedOption);
                    }
                }
                else if (!isCompatibleForNavigation)
                {
                    SetSelectedDrawerOption(_currentDrawerOption = previousSelectedOption);
                }
            }

            // Every path except Feedback ends here by closing the drawer; Feedback closes it
            // before returning.
            _drawerLayout.CloseDrawers();
        }

        #region Account/TransferCount Event Handlers...
        /// <summary>
        /// On success, updates the storage bar, the footer texts and the Trash row on the UI
        /// thread. On PermissionDenied, stops polling and offers a re-login. Other statuses are
        /// ignored.
        /// </summary>
        private void Account_OnAccountDetailsReceived(Account sender, RemoteActionStatus actionStatus, long requestId)
        {
            if (actionStatus == RemoteActionStatus.Success)
            {
                RunOnUiThread(() =>
                {
                    // Restarting the timer pushes the next poll a full ten seconds after each
                    // successful result.
                    ResetUpdateTimer();
                    // All storage values must be present, with total at least 1 and used and
                    // available non-negative, so the percentage below never divides by zero.
                    if (sender?.StorageDetails?.AvailableSize != null &&
                        sender?.StorageDetails?.TotalSize != null &&
                        sender?.StorageDetails?.UsedSize != null &&
                        sender.StorageDetails.TotalSize >= 1 &&
                        sender.StorageDetails.UsedSize >= 0 && sender.StorageDetails.AvailableSize >= 0)
                    {
                        // Animates from the current progress to the used percentage, computed in
                        // long arithmetic. Example: used 30 000 of total 120 000 gives 30 000 *
                        // 100 / 120 000 = 25.
                        _prgressBarAnimator.SetIntValues(_prgStorage.Progress, (int)(((long)sender.StorageDetails.UsedSize * 100) / (long)sender.StorageDetails.TotalSize));
                        _prgressBarAnimator.Start();

                        _strStorageDetails = $"{Utilities.Utilities.ToHumanReadableSize((long)sender.StorageDetails.AvailableSize, false)}" +
                                             $" of {Utilities.Utilities.ToHumanReadableSize((long)sender.StorageDetails.TotalSize, false)}" +
                                             $" free";
                        _strLoggedInDetails = $"Logged in as, {sender.Username}";
                        _lblStorage.Text = _isShowingStorageDetails ? _strStorageDetails : _strLoggedInDetails;

                        var optionsAdapter = _lstDrawerOptions.Adapter as DrawerOptionsAdapter;
                        // The Trash row is available only when the account has trash enabled. If
                        // trash is disabled while Trash is the current row, the app returns to
                        // Files and tells the user why.
                        if (sender?.AccountSettingDetails?.TrashEnabled == true)
                        {
                            optionsAdapter?.EnableOption((int)PutIoViewType.Trash);
                        }
                        else
                        {
                            optionsAdapter?.DisableOption((int)PutIoViewType.Trash);

                            // Reset to the Files view ...
                            if (_currentDrawerOption == (int)PutIoViewType.Trash)
                            {
                                SelectFragment(_mainItemViewFragment, true);
                                SetSelectedDrawerOption((int)PutIoViewType.File);
                                Utilities.Utilities.ShowToast(this, "Oops... looks like the setting 'Move deleted files to trash' was disabled. We'll move you back to your files.", ToastLength.Long);

                                _currentFragment?.OnDrawerItemSelected(_lstDrawerOptions, (int)PutIoViewType.File);
                                _currentDrawerOption = (int)PutIoViewType.File;
                            }
                        }
                    }
                });
            }
            else if (actionStatus == RemoteActionStatus.PermissionDenied)
            {
                //We need to re-login.
                RunOnUiThread(() =>
                {
                    StopUpdateTimer();
                    // Shows the dialog only once; further denied results while it is visible do
                    // not show it again.
                    if (!_logoutConfirmDialog.IsVisible)
                    {
                        var messageToDisplay = "Looks like we don't have the necessary permissions to access your account. Would you like to Re-login ?";

                        Utilities.Utilities.ShowConfirm(this, _logoutConfirmDialog, messageToDisplay, "NeedsToReloginToApp", "YES", "NO");
                    }

                });
            }
        }

        /// <summary>
        /// Ignores failures and null results. The Transfers badge is updated only when the count
        /// changes, using 0 for a null count.
        /// </summary>
        private void TransferCount_OnTransferCountDetailsReceived(TransferCount transferCount, RemoteActionStatus actionStatus, long requestId)
        {
            if (transferCount == null || actionStatus != RemoteActionStatus.Success)
                return;

            RunOnUiThread(() =>
            {
                if (_currentTransferCount?.Count != transferCount.Count)
                {
                    _currentTransferCount = transferCount;
                    _optionsAdapter.SetOptionDetailCount((int)PutIoViewType.Transfers, transferCount.Count ?? 0);
                }
            });
        }

        /// <summary>
        /// Updates the Sharing badge with the friend request count, but only when it differs from
        /// the last shown value.
        /// </summary>
        private void Handle_OnFriendRequestCountModified(object sender, int count)
        {
            RunOnUiThread(() =>
            {
                if (_currentFriendRequestCount != count)
                {
                    _currentFriendRequestCount = count;
                    _optionsAdapter.SetOptionDetailCount((int)PutIoViewType.Shares, count);
                }
            });
        }

        #endregion

        /// <summary>
        /// Starts both timers; OnResume starts them as well.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            StartUpdateTimer();
            StartFragmentUpdateTimer();
        }

        /// <summary>
        /// Resubscribes the handlers removed in OnPause and runs both timer branches immediately
        /// instead of waiting ten seconds. It then restarts the timers, closes the options dialog
        /// if it should not be showing, and registers for Cast state changes.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            RemoveEventHandlers();
            AttachEventHandlers();

            Timer_OnElapsed(_timer, null);
            Timer_OnElapsed(_fragmentUpdateTimer, null);

            StartUpdateTimer();
            StartFragmentUpdateTimer();

            if (!_isOptionDrawerVisible)
            {
                try
                {
                    _drawerOptions.Dismiss();
                }
                catch { }
            }

            if (Utilities.Utilities.IsGooglePlayServicesAvailable(this))
            {
                CastContext context = CastContext.GetSharedInstance(this);
                context?.AddCastStateListener(this);

                AttemptUpdateMediaRouteButtonStyle();
            }
        }

        /// <summary>
        /// Undoes OnResume: drops the Cast state listener, unsubscribes every handler and stops
        /// both timers, so nothing updates this activity while it is paused.
        /// </summary>
        protected override void OnPause()
        {
            if (Utilities.Utilities.IsGooglePlayServicesAvailable(this))
            {
                var context = CastContext.GetSharedInstance(this);
                context?.RemoveCastStateListener(this);
            }

            RemoveEventHandlers();
            StopUpdateTimer();
            StopFragmentUpdateTimer();

            _castSession = null;
            base.OnPause();
        }

        protected override void OnStop()
        {
            // Stops both timers again, in case they were started after OnPause.
            StopUpdateTimer();
            StopFragmentUpdateTimer();

            base.OnStop();
        }

        private void StartFragmentUpdateTimer()
        {
            Logger.Instance.Log("Starting fragment update timer.");
            _fragmentUpdateTimer?.Start();
        }

        private void StopFragmentUpdateTimer()
        {
            Logger.Instance.Log("Stopping fragment update timer.");
            _fragmentUpdateTimer?.Stop();
        }

        /// <summary>
        /// Stopping and then starting restarts the ten-second interval from now.
        /// </summary>
        public void ResetFragmentUpdateTimer()
        {
            Logger.Instance.Log("Resetting fragment update timer.");
            _fragmentUpdateTimer?.Stop();
            _fragmentUpdateTimer?.Start();
        }

        private void StartUpdateTimer()
        {
            Logger.Instance.Log("Starting update timer.");
            _timer?.Start();
        }

        private void StopUpdateTimer()
        {
            Logger.Instance.Log("Stopping update timer.");
            _timer?.Stop();
        }

        /// <summary>
        /// Same restart for the account timer. It is called after each successful account result
        /// and when the logout dialog is declined.
        /// </summary>
        private void ResetUpdateTimer()
        {
            Logger.Instance.Log("Resetting update timer.");

            _timer?.Stop();
            _timer?.Start();
        }

        /// <summary>
        /// The route button exists only after OnCreateOptionsMenu. Until then this method retries
        /// every second, returning to the UI thread for each attempt.
        /// </summary>
        private void AttemptUpdateMediaRouteButtonStyle()
        {
            if (_mediaRouteButton != null)
            {
                UpdateMediaRouteButtonStyle(_mediaRouteButton, ((bool?)_mainToolbar.Tag ?? false) ? Resource.Color.White : Resource.Color.colorPrimary);
            }
            else
            {
                Task.Delay(1000).ContinueWith(task => RunOnUiThread(AttemptUpdateMediaRouteButtonStyle));
            }
        }

        /// <summary>
        /// Fired by the first status update after a cast load. It unregisters the listener so later
        /// updates do not reopen the controls, then opens the expanded controller if the setting
        /// asks for it.
        /// </summary>
        private void RemoteMediaClientListener_OnStatusUpdatedEvent(object sender, EventArgs eventArgs)
        {
            if (!Utilities.Utilities.IsGooglePlayServicesAvailable(this))
            {
                return;
            }

            var remoteMediaClient = _sessionManager?.CurrentCastSession?.RemoteMediaClient;
            remoteMediaClient?.UnregisterCallback(_remoteMediaClientListener);

            if (ApplicationSettings.GetInstance().ShowExpandedControls)
            {
                var playbackActivity = new Intent(this, typeof(CustomExpandedControllerActivity));
                StartActivity(playbackActivity);
            }
        }

        /// <summary>
        /// Reacts to Cast state changes. It shows the hint once devices are available, rebuilds the
        /// autoplay playlist on connection, recolours the route button and reattaches the progress
        /// listener.
        /// </summary>
        public void OnCastStateChanged(int newState)
        {
            if (newState != CastState.NoDevicesAvailable)
                ShowIntroductoryOverlay();

            // Automatically play the next song in the current playlist if a cast has ended ...
            if (newState == CastState.Connected)
            {
                // The old playlist is reset before a new one is bound to the current remote
                // client.
                _autoPlayingPlayList?.Reset();
                _autoPlayingPlayList = new CastMediaPlayList(this, _sessionManager?.CurrentCastSession?.RemoteMediaClient);
                _autoPlayingPlayList.OnNextMediaFileDetailsReceived += AutoPlayingPlayList_OnNextMediaFileDetailsReceived;
            }

            UpdateMediaRouteButtonStyle(_mediaRouteButton, ((bool?)_mainToolbar.Tag ?? false) ? Resource.Color.White : Resource.Color.colorPrimary);

            // Get Cast Progress ...
            // NOTE: remove the listener first, we don't want the same listener registered twice in any case...
            _sessionManager?.CurrentCastSession?.RemoteMediaClient?.RemoveProgressListener(_castProgressListener);
            // Progress is reported every 5000 ms to
            // CastCastProgressListenerOnCastProgressUpdatedEvent.
            _sessionManager?.CurrentCastSession?.RemoteMediaClient?.AddProgressListener(_castProgressListener, 5000);
        }

        /// <summary>
        /// Called when the playlist has the next file. A visible detail screen follows along if it
        /// shows the previous file, and the file is then cast through the same loaders used for
        /// direct casting. A null file is ignored.
        /// </summary>
        private void AutoPlayingPlayList_OnNextMediaFileDetailsReceived(MediaFile mediaFile)
        {
            RunOnUiThread(() =>
            {
                if (mediaFile == null)
                    return;

                if (_currentFragment == _fileItemViewFragment && _fileItemViewFragment.GetFile()?.Id == mediaFile.PreviousFile?.Id)
                {
                    _fileItemViewFragment.SetFile(mediaFile);
                }
                else if (_currentFragment == _videoItemViewFragment && _videoItemViewFragment.GetVideoFile()?.Id == mediaFile.PreviousFile?.Id)
                {
                    _videoItemViewFragment.SetVideoFile(mediaFile as Video);
                }

                if (mediaFile is AudioFile audioFile)
                {
                    Utilities.Utilities.ShowToast(this, $"Playing next audio file, '{mediaFile.FileName}'.", ToastLength.Long);
                    FileItemViewFragment_OnAudioDetailsReceivedForCasting(_fileItemViewFragment, audioFile, mediaFile.GetStreamLink(), mediaFile.ContentType);
                }
                else if (mediaFile is Video video)
                {
                    Utilities.Utilities.ShowToast(this, $"Playing next video file, '{mediaFile.FileName}'.", ToastLength.Long);
                    // Videos with an MP4 version are cast as video/mp4, and others with their own
                    // content type, along with their default subtitle.
                    string contentType = video.IsMp4Available == true ? "video/mp4" : video.ContentType;
                    VideoItemViewFragment_OnVideoDetailsReceivedForCasting(_videoItemViewFragment, video, mediaFile.GetStreamLink(), contentType, video.GetDefaultSubtitle());
                }
            });
        }

        /// <summary>
        /// Clearing the reference stops ShowIntroductoryOverlay from removing an overlay that is
        /// already gone.
        /// </summary>
        public void OnOverlayDismissed()
        {
            _introductoryOverlay = null;
        }

        /// <summary>
        /// Forwards cast progress to the playlist's position tracking. Any failure, such as having
        /// no current session, is only logged.
        /// </summary>
        private void CastCastProgressListenerOnCastProgressUpdatedEvent(ChromecastProgressListener progressListener, long elapsedMilliseconds, long durationMilliseconds)
        {
            try
            {
                CastMediaPlayList.UpdateCurrentMediaFileProgress(_sessionManager.CurrentCastSession.RemoteMediaClient, elapsedMilliseconds, durationMilliseconds);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("Failed to update current progress for some reason.", ex);
            }
        }

        /// <summary>
        /// Asks whether to open finished downloads that have not yet been consumed. With none it
        /// shows nothing, and with exactly one it uses the singular message.
        /// </summary>
        public void OnDownloadsCompleted()
        {
            RunOnUiThread(() =>
            {
                var items = DownloadCompleteListener.GetUnconsumedDownloadDetailCount();
                if (items == 0)
                    return;

                var message = items == 1 ? "Looks like a file you wanted to open has completed downloading. Would you like to open this file ?" :
                    "Looks like a couple of files you wanted to open have completed downloading. Would you like to open these files ?";

                _openCompletedDownloadConfirmDialog.SetMessage(message);
                _openCompletedDownloadConfirmDialog.SetButton2Text("YES");
                _openCompletedDownloadConfirmDialog.SetButton1Text("NO");
                _openCompletedDownloadConfirmDialog.Show(SupportFragmentManager, "ConfirmOpenCompleteDownloads");
            });
        }

        /// <summary>
        /// The stored value holds the ticks of the last update prompt, and the updater service is
        /// asked whenever that date differs from today. The value is written only when a prompt is
        /// shown, so until then every account tick asks the service.
        /// </summary>
        private void CheckForUpdates()
        {
            long lastInformedTime = Utilities.Utilities.GetIntegerFromPreferences("application.update_service.last_update_informed_time");
            // Math.Max keeps the ticks non-negative, because DateTime rejects negative ticks. A
            // value of 0 becomes year 1, which never matches today.
            DateTime lastCheckTime = new DateTime(Math.Max(lastInformedTime, 0));
            if (lastCheckTime.Date != DateTime.Now.Date)
            {
                ApplicationUpdaterService.Instance.CheckForUpdates("putio.client.android");
            }
        }

        /// <summary>
        /// Removable storage needs a folder grant, so a new request code starts the permission flow
        /// and the request waits in _storagePermissionRequests for OnActivityResult. Other
        /// locations are accepted at once with a DocumentFile for the path.
        /// </summary>
        public void OnStoragePermissionsRequested(xdm.StoragePermissionsHandler.StoragePermissionsDetail.Request request)
        {
            RunOnUiThread(() =>
            {
                int requestCode = Utilities.Utilities.GetNextRequestCode();
                if (Utilities.StorageUtils.IsInRemovableStorage(request.StorageLocation))
                {
                    Utilities.Utilities.CheckAndTakeRemovableStoragePermissions(this, request.StorageLocation, requestCode);
                    _storagePermissionRequests.Add(requestCode, request);
                }
                else
                {
                    Java.IO.File file = new Java.IO.File(request.StorageLocation);
                    request.AcceptRequest(DocumentFile.FromFile(file));
                }
            });
        }

        /// <summary>
        /// Shows the update prompt at most once per calendar day, recording the current time first
        /// so that CheckForUpdates and later results that day skip it. Example: after a prompt at
        /// 09:00, further update results are ignored until midnight.
        /// </summary>
        private void UpdateService_OnApplicationUpdateFound(ApplicationUpdaterService sender, Version currentVersion, Version latestVersion)
        {
            RunOnUiThread(() =>
            {
                long lastInformedTime = Utilities.Utilities.GetIntegerFromPreferences("application.update_service.last_update_informed_time");
                DateTime lastCheckTime = new DateTime(Math.Max(lastInformedTime, 0));
                if (lastCheckTime.Date != DateTime.Now.Date)
                {
                    Utilities.Utilities.SetIntegerInPreferences("application.update_service.last_update_informed_time", DateTime.Now.Ticks);

                    var message = "Hi there,\nLooks like there is an importance update for the app. Would you like to visit the PlayStore and update the app?";
                    Utilities.Utilities.ShowConfirm(this, _getUpdateConfirmDialog, message, "MainActivity.ConfirmGetUpdate", "Yes", "No");
                }
            });
        }
    }
}
