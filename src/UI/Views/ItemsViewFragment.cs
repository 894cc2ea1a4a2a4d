/*
 * Android fragment that shows one recycler list, which switches between files, transfers, uploads,
 * downloads and trash. OnCreate restores state from a bundle: the view type, the current directory
 * looked up in FileCache, per-folder list states stored under prefixed keys, account details kept
 * as JSON, and search results. OnCreateView inflates the layout only once and then reuses it. It
 * maps the widgets, builds one adapter per list kind on the same recycler, and makes sure a root
 * directory with id 0 is in FileCache. OnStart subscribes to shared static and singleton events.
 * When _shouldReload is set, it also reloads the current view type once by calling the matching
 * drawer handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Animation;
using Android.Media;
using Android.OS;
using Android.Speech.Tts;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Humanizer;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Activities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using xdm;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using DialogFragment = Android.Support.V4.App.DialogFragment;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using Object = Java.Lang.Object;
using Path = Android.Graphics.Path;
using Point = Android.Graphics.Point;
using Rect = Android.Graphics.Rect;
using Timer = System.Timers.Timer;
using Uri = Android.Net.Uri;
using View = Android.Views.View;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        /// <summary>
        /// Started in OnStart through a null-conditional call, so it may be null and nothing runs
        /// then.
        /// </summary>
        private Timer _timer;
        private AppCompatCheckBox _chkSelectAll;
        private ReselectableSpinner _spnSortBy;
        private StatefulRecyclerView _lstFileList;
        private FrameLayout _layoutLoading;
        private TextView _lblLoadingMesssage;
        private ImageView _imgLoadingImage;
        private ImageView _imgBackButton;
        private LinearLayout _layoutLoadingVisualContainer;
        private TextView _lblViewTitle;
        private TextView _lblEmptyStatus;
        private FileItemAdapter _fileItemAdapter;
        private TransferItemAdapter _transferItemAdapter;
        private UploadItemAdapter _uploadItemAdapter;
        private DownloadItemAdapter _downloadItemAdapter;
        private TrashFileItemAdapter _trashFileItemAdapter;
        private SwipeRefreshLayout _layoutSwipeRefresh;
        private RecyclerView.LayoutManager _layoutManager;

        /// <summary>
        /// The full list of sort choices for the spinner, with a separate current choice kept for
        /// files, transfers, uploads and trash.
        /// </summary>
        private List<SpinnerSortOptionItem> _lstSortOptions;
        private SpinnerSortOptionItem _currentFileSortOption;
        private SpinnerSortOptionItem _currentTransferSortOption;
        private SpinnerSortOptionItem _currentUploadSortOption;
        private SpinnerSortOptionItem _currentTrashSortOption;
        private IconSpinnerAdapter _sortOptionsAdapter;

        private LoadingDialog _loadingDialog;
        private InputDialog _fileNameInputDialog;
        private ConfirmDialog _confirmDialog;
        private Action _removeCancelledUpload;
        private InformDialog _informDialog;
        private MultiOptionDialog _multiOptionDialog;
        private ItemInformationDialog _itemInformationDialog;
        private TorrentUploadMethodsDialog _torrentUploadMethodsDialog;
        private RemoteFolderBrowserDialog _remoteFolderBrowser;
        private LocalFileBrowserDialog _localFileBrowser;
        private DownloadLinksDialog _downloadLinkDialog;
        private ShareFileDialog _shareFileDialog;
        private SelectFriendsDialog _selectFriendsDialog;

        private FloatingActionButton _fabMain;
        private int _currentFabMainResourceImage;

        /// <summary>
        /// The root always has id 0; OnCreateView replaces the placeholder with the cached root or
        /// records a new one.
        /// </summary>
        private Entities.Directory _rootDirectory;
        /// <summary>
        /// Stays null on a fresh start until OnCreateView falls back to the root; after recreation
        /// OnCreate may set it from the cache.
        /// </summary>
        private Entities.Directory _currentDirectory;
        private SearchResults _currentSearchResult;

        private AlphaAnimation _alphaAnimationIn;
        private AlphaAnimation _alphaAnimationOut;
        private ObjectAnimator _floatingButtonColorAnimator;

        private MainActivity _mainActivity;
        private View _view;
        private long _lastReceivedRequestIdTransfers;
        /// <summary>
        /// OnCreate and OnCreateView set this to true and OnStart clears it, so the list reloads
        /// once per creation instead of on every start.
        /// </summary>
        private bool _shouldReload;
        /// <summary>
        /// Saved list states, keyed by view type and by folder id, so a list can return to its
        /// earlier position.
        /// </summary>
        private Dictionary<PutIoViewType, IParcelable> _perViewTypeRecyclerViewState;
        private Dictionary<long, IParcelable> _perFolderRecyclerViewState;

        public event EventHandler<File> OnSpecialFileSelected;

        public PutIoViewType CurrentViewType => _currentViewType;

        public override void OnCreate(Bundle state)
        {
            base.OnCreate(state);

            #region Setup Globally Shared Classes

            // These setup calls run on every creation, whether or not a saved bundle exists.
            _shouldReload = true;
            Utilities.Utilities.SetupEverything(Activity);
            CacheUtilities.LoadupEverything();
            SetupSortOptions();
            RecoveryPreviousSortOptions();

            #endregion

            #region Search For State

            // The bundle is null on a first launch, so restoration only happens when the fragment
            // is recreated.
            if (state != null)
            {
                // Created here because OnCreate runs before OnCreateView, which is where the other
                // collections are built.
                if (_perFolderRecyclerViewState == null)
                {
                    _perFolderRecyclerViewState = new Dictionary<long, IParcelable>();
                }

                if (state.ContainsKey("ItemsViewFragment.CurrentViewType"))
                {
                    // The view type is stored as an int and cast back to the enum.
                    var currentViewTypeRaw = state.GetInt("ItemsViewFragment.CurrentViewType");
                    _currentViewType = (PutIoViewType)currentViewTypeRaw;
                }

                if (state.ContainsKey("ItemsViewFragment.CurrentDirectory"))
                {
                    var currentDirectoryId = state.GetLong("ItemsViewFragment.CurrentDirectory");
                    // If the id is not in the cache or is not a directory, the `as` cast gives
                    // null, and OnCreateView later falls back to the root.
                    _currentDirectory = FileCache.GetInstance().Find(currentDirectoryId) as Entities.Directory;
                }

                // Each list state is stored under this prefix followed by a folder id, so a key
                // ending in ".42" restores the state for folder 42.
                var list = state.KeySet().Where(i => i.StartsWith("MainActivity.FileListStatePrefix.", StringComparison.Ordinal));
                foreach (var item in list)
                {
                    long id;
                    var viewState = state.GetParcelable(item) as IParcelable;
                    // Keys whose suffix is not a valid long, or whose value is not parcelable, are
                    // skipped.
                    if (viewState != null && long.TryParse(item.Replace("MainActivity.FileListStatePrefix.", ""), out id))
                    {
                        // If a folder id is already present, the first entry is kept.
                        if (!_perFolderRecyclerViewState.ContainsKey(id))
                        {
                            _perFolderRecyclerViewState.Add(id, viewState);
                        }
                    }
                }

                // The account, its storage and its settings are stored as three separate JSON
                // strings, and blank strings become null.
                if (state.ContainsKey("ItemsViewFragment.AccountDetails"))
                {
                    try
                    {
                        var accountJson = state.GetString("ItemsViewFragment.AccountDetails");
                        var accountStorage = state.GetString("ItemsViewFragment.AccountDetails.Storage");
                        var accountSettings = state.GetString("ItemsViewFragment.AccountDetails.Settings");

                        var account = string.IsNullOrWhiteSpace(accountJson) ? null : new Account(JObject.Parse(accountJson));
                        var storage = string.IsNullOrWhiteSpace(accountStorage) ? null : new Storage(JObject.Parse(accountStorage));
                        var settings = string.IsNullOrWhiteSpace(accountSettings) ? null : new AccountSettings(JObject.Parse(accountSettings));

                        // With no account this leaves OnCreate entirely, so the search results
                        // below are not restored from this bundle.
                        if (account == null)
                        {
                            return;
                        }

                        account.StorageDetails = storage;
                        account.AccountSettingDetails = settings;
                        // Publishes the restored account through the static
                        // Account.AccountDetails, together with the storage and settings parsed
                        // alongside it.
                        Account.AccountDetails = account;
                    }
                    catch (Exception)
                    {
                        // Suppressed
                    }
                }

                // Runs only when account restoration did not return early; a JSON parse error is
                // caught above and still reaches this line.
                _currentSearchResult = SearchResults.CreateFromBundle(state, "SearchResults.Files");
            }

            #endregion //Search for State
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before the early return so that OnStart also reloads when the cached view is
            // reused.
            _shouldReload = true;

            // A reused view keeps its widgets, adapters and dictionaries, so the setup below runs
            // once per fragment instance.
            if (_view != null)
            {
                return _view;
            }

            _view = inflater.Inflate(Resource.Layout.ItemsViewFragment_Layout, container, false);

            #region Mapping Activity Components

            _lstFileList = _view.FindViewById<StatefulRecyclerView>(Resource.Id.recyclerViewFiles);
            _layoutLoading = _view.FindViewById<FrameLayout>(Resource.Id.layoutLoading);
            _chkSelectAll = _view.FindViewById<AppCompatCheckBox>(Resource.Id.chkSelectAll);
            _lblViewTitle = _view.FindViewById<TextView>(Resource.Id.lblViewTitle);
            _layoutSwipeRefresh = _view.FindViewById<SwipeRefreshLayout>(Resource.Id.layoutSwipeRefresh);
            _spnSortBy = _view.FindViewById<ReselectableSpinner>(Resource.Id.spnSortBy);
            _lblLoadingMesssage = _view.FindViewById<TextView>(Resource.Id.lblLoading);
            _imgLoadingImage = _view.FindViewById<ImageView>(Resource.Id.imgLoading);
            _imgBackButton = _view.FindViewById<ImageView>(Resource.Id.imgBackButton);
            _layoutLoadingVisualContainer = _view.FindViewById<LinearLayout>(Resource.Id.layoutLoadingVisualContainer);
            _fabMain = _view.FindViewById<FloatingActionButton>(Resource.Id.fabMain);
            _lblEmptyStatus = _view.FindViewById<TextView>(Resource.Id.lblEmptyStatus);
            // This is null if the hosting activity is not a MainActivity.
            _mainActivity = Activity as MainActivity;
            // A placeholder root, replaced further down by the cached root directory when one
            // exists.
            _rootDirectory = new Entities.Directory(0);

            #endregion //Mapping Activity Components

            #region Initializing Globally Shared Classes/Animations

            // A short fade between 80% and 100% opacity that lasts 100 ms in each direction.
            _alphaAnimationIn = new AlphaAnimation(0.8f, 1f)
            {
                Duration = 100
            };
            _alphaAnimationOut = new AlphaAnimation(1f, 0.8f)
            {
                Duration = 100
            };

            #endregion //Initializing Globally Shared Classes/Animations

            #region Initializing The File Lists

            // All five adapters are bound to the same recycler, and the file adapter is attached
            // first as the default.
            _fileItemAdapter = new FileItemAdapter(Activity, _lstFileList, new List<File>(), null, -1);
            _transferItemAdapter = new TransferItemAdapter(Activity, _lstFileList, new List<Transfer>());
            _uploadItemAdapter = new UploadItemAdapter(Activity, _lstFileList, new List<Upload>());
            _downloadItemAdapter = new DownloadItemAdapter((AppCompatActivity) Activity, _lstFileList, Resource.Layout.DownloadItemLayout, new List<DownloadProgress>());
            _trashFileItemAdapter = new TrashFileItemAdapter(Activity, _lstFileList, new List<DeletedFile>());
            // Both dictionaries start empty here, which replaces any folder states that OnCreate
            // put into the folder dictionary.
            _perViewTypeRecyclerViewState = new Dictionary<PutIoViewType, IParcelable>();
            _perFolderRecyclerViewState = new Dictionary<long, IParcelable>();

            #endregion //Initializing The File Lists

            #region Setting Up The Default Font

            // Custom fonts are applied only when their typefaces have been loaded.
            if (Utilities.Utilities.GetDefaultTypeface() != null)
            {
                Utilities.Utilities.SetDefaultFont(_view as ViewGroup);
            }
            if (Utilities.Utilities.GetIconFontTypeface1() != null)
            {
                Utilities.Utilities.SetIconFontTypeface1(_spnSortBy);
            }


            //Turn off changing animations, which makes the animation really odd.
            var simple = (SimpleItemAnimator) _lstFileList.GetItemAnimator();
            // With change animations off and every duration set to zero, adapter updates appear at
            // once.
            simple.SupportsChangeAnimations = false;

            simple.AddDuration = 0;
            simple.ChangeDuration = 0;
            simple.MoveDuration = 0;
            simple.RemoveDuration = 0;

            //This makes sure that no crash happens when we scroll through the pages.
            UpdateMainLayoutManager();

            // Attached after the layout manager has been set up by UpdateMainLayoutManager.
            _lstFileList.SetAdapter(_fileItemAdapter);

            #endregion

            #region Temporary

            // Starts the looping visual on the loading image, using an animation resource given by
            // its numeric id.
            _imgLoadingImage.StartAnimation(AnimationUtils.LoadAnimation(Context, 2130771981));

            #endregion

            //Find root directory. Record if it doesn't exist.
            var rootDirectory = FileCache.GetInstance().Find(_rootDirectory.Id ?? 0) as Entities.Directory;
            // When the cache has no id 0, a root named "Your Files" is recorded, and the
            // assignment inside the call makes it _rootDirectory; a restored current directory
            // stays, otherwise the current directory becomes this root.
            if (rootDirectory == null)
            {
                FileCache.GetInstance().Record(_rootDirectory = new Entities.Directory(0)
                {
                    FileName = "Your Files"
                }, false, null);
            }
            else
            {
                _rootDirectory = rootDirectory;
            }

            //Assigning root directory to the current directory, if the current directory doesn't exist.
            _currentDirectory = _currentDirectory ?? _rootDirectory;

            SetupDrawerStates();
            Initialize();

            return _view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Restarts the timer on each start, if one has been created.
            _timer?.Start();

            #region Event Handlers

            #region Directory

            // The handlers attach to static events, so this fragment receives directory, transfer,
            // file, zip, trash, archive and search callbacks from shared sources.
            Directory.OnFileListReceived += Directory_OnFileListReceived;
            Directory.OnDirectoryCreated += Directory_OnDirectoryCreated;
            Directory.OnFilesDeleted += Directory_OnFilesDeleted;
            Directory.OnFilesMovedOut += Directory_OnFilesMovedOut;
            Directory.OnFilesMovedIn += Directory_OnFilesMovedIn;
            Directory.OnTransferUploaded += Directory_OnTransferUploaded;
            Directory.OnFileUploaded += Directory_OnFileUploaded;

            #endregion //Directory

            #region Transfers

            // Transfer completion comes from the TransferCache singleton, while the remaining
            // transfer events are static events on Transfer.
            TransferCache.GetInstance().OnTransfersCompletedEventHandler += TransferCache_OnTransfersCompletedEventHandler;
            Transfer.OnAllTransferDetailsReceivedEventHandler += Transfer_OnAllTransferDetailsReceivedEventHandler;
            Transfer.OnTransferAddedEventHandler += Transfer_OnTransferAddedEventHandler;
            Transfer.OnTransfersRemovedEventHandler += Transfer_OnTransfersRemovedEventHandler;
            Transfer.OnAllTransfersCleared += Transfer_OnAllTransfersCleared;

            #endregion //Transfers

            #region File

            File.OnFileDownloadLinkReceived += File_OnFileDownloadLinkReceived;
            File.OnFileRenamed += File_OnFileRenamed;
            File.OnFileSharedPublicly += File_OnFileSharedPublicly;
            File.OnFileShared += File_OnFileShared;
            File.OnFileDeleted += File_OnFileDeleted;

            #endregion //File

            #region Zip

            Zip.OnZipCreated += Zip_OnZipCreated;
            Zip.OnZipDetailsReceived += Zip_OnZipDetailsReceived;

            #endregion //Zip

            #region Trash

            Trash.OnTrashListReceived += Trash_OnTrashListReceived;
            Trash.OnTrashListCleared += Trash_OnTrashListCleared;
            Trash.OnTrashFilesRemoved += Trash_OnTrashFilesRemoved;
            Trash.OnTrashFilesRestored += Trash_OnTrashFilesRestored;

            #endregion //Trash

            #region Archive

            Archive.OnArchiveExtractRequestReceived += Archive_OnArchiveExtractRequestReceived;
            Archive.OnExtractionDetailsReceived += Archive_OnExtractionDetailsReceived;
            Archive.OnExtractionsCompleted += Archive_OnExtractionsCompleted;

            #endregion //Archive

            #region Search

            SearchHelper.OnSearchResultsReceived += SearchHelper_OnSearchResultsReceived;

            #endregion //Search

            #region Upload

            // Upload status and upload completion come from the UploadCache singleton.
            UploadCache.GetInstance().OnFileUploadStatusChanged += UploadCache_OnFileUploadStatusChanged;
            UploadCache.GetInstance().OnFileUploaded += UploadCache_OnFileUploaded;
            UploadCache.GetInstance().OnTransferUploaded += UploadCache_OnTransferUploaded;
            #endregion

            #region DownloadManager

            // DownloadManager.Instance reports the whole download lifecycle: added, started,
            // progress, stopped, resumed, cancelled, errors, completion and removal.
            DownloadManager.Instance.OnDownloadAdded += DownloadManager_OnDownloadAdded;
            DownloadManager.Instance.OnDownloadStarted += DownloadManager_OnDownloadStarted;
            DownloadManager.Instance.OnDownloadCancelled += DownloadManager_OnDownloadCancelled;
            DownloadManager.Instance.OnDownloadErrorOccurred += DownloadManager_OnDownloadErrorOccurred;
            DownloadManager.Instance.OnDownloadProgressChanged += DownloadManager_OnDownloadProgressChanged;
            DownloadManager.Instance.OnDownloadCompleted += DownloadManager_OnDownloadCompleted; ;
            DownloadManager.Instance.OnDownloadRemoved += DownloadManagerOnDownloadRemoved;
            DownloadManager.Instance.OnDownloadStopped += DownloadManager_OnDownloadStopped;
            DownloadManager.Instance.OnDownloadResumed += DownloadManager_OnDownloadResumed;
            DownloadManager.Instance.OnOpenRequestError += DownloadManager_OnOpenRequestError;

            #endregion //DownloadManager

            #endregion //Event Handlers

            #region On Everything

            // Runs only on the first start after a creation, using the view type restored in
            // OnCreate or Unknown on a fresh launch.
            if (_shouldReload)
            {
                _shouldReload = false;

                // Each case resets the type to Unknown before calling its drawer handler with
                // false, so the handler starts from Unknown instead of the type it is about to
                // select.
                switch (_currentViewType)
                {
                    case PutIoViewType.Unknown: //Almost that means this is a new application started, not a configuration change.

                        _currentViewType = PutIoViewType.Unknown; //Even thought it's already unknown, just to make it meaningful.
                        LstDrawerOptions_OnFilesItemSelected(false);
                        break;

                    case PutIoViewType.Transfers:

                        _currentViewType = PutIoViewType.Unknown;
                        LstDrawerOptions_OnTransfersItemSelected(false);
                        break;

                    case PutIoViewType.Uploads:

                        _currentViewType = PutIoViewType.Unknown;
                        LstDrawerOptions_OnUploadsItemSelected(false);
                        break;

                    case PutIoViewType.Trash:

                        _currentViewType = PutIoViewType.Unknown;
                        LstDrawerOptions_OnTrashItemSelected(false);
                        break;

                    case PutIoViewType.Downloads:

                        _currentViewType = PutIoViewType.Unknown;
                        LstDrawerOptions_OnDownloadsItemSelected(false);
                        break;

                    default:

                        // This check is true for a view type of File. Any other value not listed
                        // falls through here without reloading.
                        if (_currentViewType == PutIoViewType.File)
                        {
                            //This will force it to request the data from the web server.
                            _currentViewType = PutIoViewType.File;

                            // Read before any request is made: a directory that already holds
                            // items gets two calls, first with false and then with true, while an
                            // empty directory gets only the false call and a null directory gets
                            // none.
                            var allAvailable = _currentDirectory?.HasAnything() ?? false;

                            // Reapplies the saved file sort option before the list is requested,
                            // so the spinner and the sort order stay in step.
                            SetSortOption(_currentFileSortOption); //To notify of sortby change
                            _currentDirectory?.GetFileList(_requestIdDirListRetrieval, false);
                            if (allAvailable)
                            {
                                _currentDirectory?.GetFileList(_requestIdDirListRetrieval, true);
                            }
                        }
                        break;
                }
            }

            #endregion //On Everything
        }
    }
}
