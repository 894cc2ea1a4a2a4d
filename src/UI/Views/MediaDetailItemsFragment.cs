/*
 * Shows the media library: a grid of scanned media details, a horizontal strip of recently played
 * items, a sort spinner and a row of media-type tag checkboxes that filter the grid. Items are
 * read from MediaDetailsCache and RecentlyPlayedMediaCache, and cache events are passed to the UI
 * thread before they touch views. Media scans go through MediaDetailsRetriever and are started by
 * the scan button, a periodic timer, the startup check or AddMediaScanRequest. Directories
 * requested while a scan runs wait in a queue that each scan completion drains one at a time.
 * OnCreate restores state and subscribes static cache events, OnCreateView binds views and the
 * timer, and OnResume rebuilds both adapters and subscribes the scan and recent-list events that
 * OnPause removes again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Humanizer;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Timer = System.Timers.Timer;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    /// <summary>
    /// Raises OnMediaDetailItemChosen and OnRecentMediaItemSelected when the user taps an item, so
    /// the hosting activity decides what to open.
    /// </summary>
    public class MediaDetailItemsFragment : ControlledViewFragment
    {
        #region Class Members

        /// <summary>
        /// First-in, first-out queue of directories that arrived while a scan was running.
        /// Instance_OnScanCompleted starts one queued directory per completion. The queue is
        /// cleared whenever a full scan (null directory) starts successfully or the media category
        /// is disabled, and duplicates are refused by AddMediaScanRequest.
        /// </summary>
        private readonly List<Directory> _pendingDirectoriesToScan = new List<Directory>();

        /// <summary>
        /// Static, so it is shared by every instance of this fragment and survives fragment
        /// recreation within the process. It becomes true on the first scan completion and from
        /// then on stops StartInitialMediaScan from repeating the startup scan, unless the
        /// RequiresInitialMediaScan setting asks for one.
        /// </summary>
        private static bool _initialScanDone;
        /// <summary>
        /// Periodic scan timer from System.Timers, so Elapsed runs on a thread-pool thread rather
        /// than the UI thread. It is created disabled and is only started by
        /// ApplyMediaScanFrequency for the timed frequency modes.
        /// </summary>
        private Timer _timer;

        private StatefulRecyclerView _recyclerView;
        private StatefulRecyclerView _recyclerViewRecentList;
        private LinearLayout _imgStartMediaScan;
        private ProgressBar _progressMediaScan;
        private LinearLayout _layoutRecentMediaListContainer;
        private LinearLayout _layoutSettingDisabled;
        private ImageView _imgComplementingImage;
        private TextView _txtSettingDisabledPart1;
        private TextView _txtSettingDisabledPart2;
        private TextView _txtEmptyLibrary;
        private TextView _btnClearRecentList;
        private TextView _btnExpandRecentList;
        private LinearLayout _layoutMediaTypeTagContainer;
        private LinearLayout _layoutMediaTypeTagRow;

        private global::Android.Support.V7.Widget.RecyclerView.LayoutManager _layoutManager;
        private global::Android.Support.V7.Widget.RecyclerView.LayoutManager _layoutManagerRecentList;
        private MediaDetailsItemAdapter _mediaDetailsItemAdapter;
        private RecentlyPlayedItemAdapter _recentItemsAdapter;
        private global::Android.Support.V7.Widget.DividerItemDecoration _spacingDecoration;
        private ReselectableSpinner _spinnerSortBy;

        private ConfirmDialog _confirmClearRecents;
        /// <summary>
        /// Whether the recent strip is expanded. It is kept in the instance-state bundle, and
        /// OnCreateView collapses the strip again when this is false.
        /// </summary>
        private bool _currentIsRecentsExpanded = true;
        /// <summary>
        /// Passed to every MediaDetailsRetriever.StartScan call made here, whether the scan is full
        /// or for a single directory.
        /// </summary>
        private RequestIdListContainer _requestIdContainer;
        /// <summary>
        /// Last search text. LoadMediaDetails applies it again each time it builds a new grid
        /// adapter.
        /// </summary>
        private string _searchString;
        private InformDialog _informDialog;

        /// <summary>
        /// Built once by SetupSortOptions; each item's ItemIdentifier equals its index, which
        /// SetSortOption also uses as the spinner position.
        /// </summary>
        private List<SpinnerSortOptionItem> _lstSortOptions;
        private IconSpinnerAdapter _sortOptionsAdapter;
        /// <summary>
        /// A clone of the chosen list item, so setting its sort order never changes the shared
        /// entry in _lstSortOptions.
        /// </summary>
        private SpinnerSortOptionItem _currentMediaSortOption;
        /// <summary>
        /// Lowercase tags from the checked checkboxes. They are saved in the bundle and used to
        /// pre-check new checkboxes and to filter the adapter.
        /// </summary>
        private string[] _currentSelectedTags;
        private List<string> _currentAvailableMediaTypeTags;

        /// <summary>
        /// Debounce flag for cache additions. MediaDetailsCache_OnMediaDetailAdded sets it;
        /// OnDelayedUpdateRequest, ApplyMediaDetailSort and LoadMediaDetails clear it.
        /// </summary>
        private bool _isUpdatePending;

        public event EventHandler<MediaDetails> OnMediaDetailItemChosen;
        public event EventHandler<RecentlyPlayedMedia> OnRecentMediaItemSelected;

        #endregion

        #region Initialization

        public override void OnCreate(Bundle state)
        {
            // SetupSortOptions must run before the preference lookup below, because that lookup
            // searches _lstSortOptions by identifier.
            base.OnCreate(state);

            Utilities.Utilities.SetupEverything(Activity);
            CacheUtilities.LoadupEverything();

            SetupSortOptions();

            // When nothing is stored, or no option has the stored identifier, the option stays
            // null and falls back to the first option further down.
            if (SpinnerSortOptionItem.RecoverFromPreferences("SelectedSortOption.MediaDetails", out int sortItemId, out SpinnerSortOptionItem.SortOrder userSpecifiedOrder))
            {
                _currentMediaSortOption = _lstSortOptions.FirstOrDefault(i => i.ItemIdentifier == sortItemId)?.Clone() as SpinnerSortOptionItem;
                _currentMediaSortOption?.SetSortOrder(userSpecifiedOrder);
            }

            // The bundle is non-null only when the fragment is being recreated; on a fresh start
            // the defaults set below apply.
            if (state != null && state.ContainsKey("MediaItemsViewFragment.SelectedMediaRTypeTags"))
            {
                _currentSelectedTags = state.GetStringArray("MediaItemsViewFragment.SelectedMediaRTypeTags");
            }

            if (state != null && state.ContainsKey("MediaItemsViewFragment.RecentsListShown"))
            {
                _currentIsRecentsExpanded = state.GetBoolean("MediaItemsViewFragment.RecentsListShown");
            }

            if (state != null && state.ContainsKey("MediaItemsViewFragment.AllAvailableMediaTypeTags"))
            {
                _currentAvailableMediaTypeTags = new List<string>(state.GetStringArray("MediaItemsViewFragment.AllAvailableMediaTypeTags"));
            }

            // These fallbacks make sure the three fields are never null for the rest of the
            // lifecycle.
            _currentMediaSortOption = _currentMediaSortOption ?? _lstSortOptions.First();
            _currentSelectedTags = _currentSelectedTags ?? new string[0];
            _currentAvailableMediaTypeTags = _currentAvailableMediaTypeTags ?? new List<string>();

            // Removing before adding keeps exactly one subscription per handler if OnCreate runs
            // again. These are static events, so they keep this fragment reachable until OnDestroy
            // removes them.
            MediaDetailsCache.OnMediaDetailAdded -= MediaDetailsCache_OnMediaDetailAdded;
            MediaDetailsCache.OnMediaDetailRemoved -= MediaDetailsCache_OnMediaDetailRemoved;
            MediaDetails.OnVideosRemoved -= MediaDetails_OnVideosRemoved;

            MediaDetailsCache.OnMediaDetailAdded += MediaDetailsCache_OnMediaDetailAdded;
            MediaDetailsCache.OnMediaDetailRemoved += MediaDetailsCache_OnMediaDetailRemoved;
            MediaDetails.OnVideosRemoved += MediaDetails_OnVideosRemoved;
        }

        /// <summary>
        /// The sort option goes to preferences and so survives a restart of the app; tags, expanded
        /// state and available tags go only into the bundle and last only across recreation.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            _currentMediaSortOption?.SaveInPreferences("SelectedSortOption.MediaDetails");
            outState.PutStringArray("MediaItemsViewFragment.SelectedMediaRTypeTags", _currentSelectedTags);
            outState.PutBoolean("MediaItemsViewFragment.RecentsListShown", _currentIsRecentsExpanded);
            outState.PutStringArray("MediaItemsViewFragment.AllAvailableMediaTypeTags", _currentAvailableMediaTypeTags.ToArray());
        }

        /// <summary>
        /// Merges bursts of additions into one refresh. The first addition schedules a refresh one
        /// second later, and later additions inside that window return early because the flag is
        /// already set. Nothing is lost, because the refresh reads the whole cache. Example: 20
        /// items added within half a second cause a single re-sort about one second after the first
        /// one.
        /// </summary>
        private void MediaDetailsCache_OnMediaDetailAdded(object sender, MediaDetails item)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_isUpdatePending)
                {
                    return;
                }

                _isUpdatePending = true;
                // The Task.Delay continuation runs on a pool thread, so OnDelayedUpdateRequest
                // moves back to the UI thread before it touches any view.
                _ = Task.Delay(1000).ContinueWith(OnDelayedUpdateRequest);
            });
        }

        /// <summary>
        /// If ApplyMediaDetailSort or LoadMediaDetails ran during the delay, they already cleared
        /// the flag and showed the latest cache, so this refresh is skipped.
        /// </summary>
        private void OnDelayedUpdateRequest(Task task)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (!_isUpdatePending)
                {
                    return;
                }

                _isUpdatePending = false;

                // Re-reads and re-sorts the whole cache with the current option, then refreshes
                // the placeholders, tag checkboxes and scan indicator in that order.
                ApplyMediaDetailSort(_currentMediaSortOption);
                UpdateEmptyStatus();
                PopulateMediaTypeTags();
                ChangeScanStatus(MediaDetailsRetriever.Instance.IsScanInProgress);
            });
        }

        /// <summary>
        /// Removals update the adapter in place instead of rebuilding it, then refresh the
        /// placeholders and tags.
        /// </summary>
        private void MediaDetailsCache_OnMediaDetailRemoved(object sender, MediaDetails item)
        {
            Activity?.RunOnUiThread(() =>
            {
                _mediaDetailsItemAdapter?.RemoveItem(item);
                UpdateEmptyStatus();
                PopulateMediaTypeTags();
            });
        }

        /// <summary>
        /// Acts only when the sender has no media files left, which matches the filter in
        /// ApplyMediaDetailSort that leaves out details without files. Details that still have
        /// files stay in the grid.
        /// </summary>
        private void MediaDetails_OnVideosRemoved(object sender, List<Video> videos)
        {
            if (sender is MediaDetails mediaDetails && !(mediaDetails.MediaFiles?.Any() ?? false))
            {
                Activity?.RunOnUiThread(() =>
                {
                    _mediaDetailsItemAdapter?.RemoveItem(mediaDetails);
                    UpdateEmptyStatus();
                    PopulateMediaTypeTags();
                });
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.fragment_media_details_item, container, false);

            _recyclerView = rootView.FindViewById<StatefulRecyclerView>(Resource.Id.recyclerView);
            _recyclerViewRecentList = rootView.FindViewById<StatefulRecyclerView>(Resource.Id.recentsList);
            _imgStartMediaScan = rootView.FindViewById<LinearLayout>(Resource.Id.imgStartMediaScan);
            _progressMediaScan = rootView.FindViewById<ProgressBar>(Resource.Id.progressMediaScan);
            _layoutRecentMediaListContainer = rootView.FindViewById<LinearLayout>(Resource.Id.layoutRecentMediaListContainer);
            _layoutSettingDisabled = rootView.FindViewById<LinearLayout>(Resource.Id.layoutSettingDisabled);
            _imgComplementingImage = rootView.FindViewById<ImageView>(Resource.Id.imgComplementingImage);
            _txtSettingDisabledPart1 = rootView.FindViewById<TextView>(Resource.Id.txtSettingDisabledPart1);
            _txtSettingDisabledPart2 = rootView.FindViewById<TextView>(Resource.Id.txtSettingDisabledPart2);
            _txtEmptyLibrary = rootView.FindViewById<TextView>(Resource.Id.txtEmptyLibrary);

            _btnClearRecentList = rootView.FindViewById<TextView>(Resource.Id.btnClearRecenList);
            _btnExpandRecentList = rootView.FindViewById<TextView>(Resource.Id.btnExpandRecentList);
            _spinnerSortBy = rootView.FindViewById<ReselectableSpinner>(Resource.Id.spinnerSortBy);

            _layoutMediaTypeTagContainer = rootView.FindViewById<LinearLayout>(Resource.Id.layoutMediaTypeTagContainer);
            _layoutMediaTypeTagRow = rootView.FindViewById<LinearLayout>(Resource.Id.layoutMediaTypeTagRow);

            // Horizontal divider for the recent strip; LoadRecentItems and the recent-list handler
            // remove it before adding it so it is never attached twice.
            _spacingDecoration = new global::Android.Support.V7.Widget.DividerItemDecoration(Context, global::Android.Support.V7.Widget.DividerItemDecoration.Horizontal);
            _spacingDecoration.SetDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.divider_horizontal_recent));

            // After recreation the fragment manager may still hold a dialog shown earlier; reusing
            // it keeps its handlers working. Otherwise a new dialog is created.
            _informDialog = (InformDialog) GetPreviouslyCreatedDialog<InformDialog>();
            _confirmClearRecents = (ConfirmDialog) GetPreviouslyCreatedDialog<ConfirmDialog>();

            // 300000 ms is five minutes. The timer stays disabled until ApplyMediaScanFrequency
            // sets the interval for the chosen mode and starts it.
            _timer = new Timer(300000) {AutoReset = true, Enabled = false};
            _requestIdContainer = new RequestIdListContainer();

            // Does nothing here when OnCreate already filled the list; it only builds the options
            // if the list is empty.
            SetupSortOptions();

            // The grid layout manager gets 115 dp, converted to pixels, as its size argument; the
            // recent strip scrolls horizontally.
            _layoutManager = new CustomGridLayoutManager(Context, Utilities.Utilities.ConvertDpToPixels(115), GridLayoutManager.Vertical, false);
            _layoutManagerRecentList = new LinearLayoutManager(Context, global::Android.Support.V7.Widget.LinearLayoutManager.Horizontal, false);
            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerViewRecentList.SetLayoutManager(_layoutManagerRecentList);
            _recyclerView.HasFixedSize = true;

            // Sets the toggle label from the strip's current visibility: "Collapse" when shown,
            // "Expand" when hidden.
            _btnExpandRecentList.Text = _recyclerViewRecentList.Visibility == ViewStates.Visible ? "Collapse" : "Expand";

            _spinnerSortBy.Adapter = _sortOptionsAdapter = new IconSpinnerAdapter(_spinnerSortBy, _lstSortOptions);
            _spinnerSortBy.SetPopupBackgroundDrawable(null);

            // Removing each handler before adding it keeps exactly one subscription if this view
            // is created again.
            _timer.Elapsed -= Timer_OnElapsed;

            _imgStartMediaScan.Click -= ImgStartMediaScan_OnClick;
            _btnClearRecentList.Click -= BtnClearRecentList_OnClick;
            _btnExpandRecentList.Click -= BtnExpandRecentList_OnClick;
            _spinnerSortBy.OnOptionSelected -= SpinnerSortBy_OnOptionSelected;

            _timer.Elapsed += Timer_OnElapsed;

            _imgStartMediaScan.Click += ImgStartMediaScan_OnClick;
            _btnClearRecentList.Click += BtnClearRecentList_OnClick;
            _btnExpandRecentList.Click += BtnExpandRecentList_OnClick;
            _spinnerSortBy.OnOptionSelected += SpinnerSortBy_OnOptionSelected;

            Utilities.Utilities.RemoveRecyclerViewAnimations(_recyclerView);
            Utilities.Utilities.SetDefaultFormalTypeface(rootView);
            Utilities.Utilities.SetIconFontTypeface1(_spinnerSortBy);
            InteractibleViewIdentifierHelper.Instance.Register(_imgStartMediaScan, "Start Media Scan");

            // Must follow timer creation: ApplyMediaScanFrequency returns at once while _timer is
            // null, so calling this earlier would neither arm the timer nor scan.
            StartInitialMediaScan();
            // Moves the spinner to the restored option without firing the selection handler.
            SetSortOption(_currentMediaSortOption);

            // Collapses the strip by running the toggle handler, which only toggles while the
            // recent container is visible.
            if (!_currentIsRecentsExpanded)
            {
                BtnExpandRecentList_OnClick(_btnExpandRecentList, EventArgs.Empty);
            }

            return rootView;
        }

        /// <summary>
        /// Both the fragment handler and the adapter's spinner events are detached while the
        /// selection is set in code, so the programmatic change does not re-sort or react as if the
        /// user had picked it. They are attached again afterwards. The identifier is used as the
        /// spinner position because SetupSortOptions assigns identifiers by index.
        /// </summary>
        private void SetSortOption(SpinnerSortOptionItem item)
        {
            if (item == null)
            {
                return;
            }

            _spinnerSortBy.OnOptionSelected -= SpinnerSortBy_OnOptionSelected;
            _sortOptionsAdapter.DisconnectSpinnerEvents();

            _spinnerSortBy.SetSelection(item.ItemIdentifier);
            _sortOptionsAdapter.SelectItem(_currentMediaSortOption);

            _sortOptionsAdapter.ConnectSpinnerEvents();
            _spinnerSortBy.OnOptionSelected += SpinnerSortBy_OnOptionSelected;
        }

        /// <summary>
        /// Each string-array entry must have the form "A | B"; it becomes an option with the
        /// trimmed parts "A" and "B", its index as identifier and Descending order. Example: the
        /// third entry gets identifier 2.
        /// </summary>
        private void SetupSortOptions()
        {
            _lstSortOptions = _lstSortOptions ?? new List<SpinnerSortOptionItem>();

            // Makes the method idempotent; the current option is reset to the first one only when
            // the list is first built, and OnCreate then replaces it with any saved choice.
            if (_lstSortOptions.Any())
            {
                return;
            }

            string[] listSortOptions = Resources.GetStringArray(Resource.Array.MediaDetailsListSortOptions);
            for (int index = 0; index < listSortOptions.Length; ++index)
            {
                string[] sortItem = listSortOptions[index].Split('|');
                _lstSortOptions.Add(new SpinnerSortOptionItem(sortItem[0].Trim(), sortItem[1].Trim(), index, SpinnerSortOptionItem.SortOrder.Descending));
            }

            _currentMediaSortOption = _lstSortOptions.First();
        }

        /// <summary>
        /// Space views between the tags fail the CheckBox test and are skipped; each checked tag is
        /// added in lowercase.
        /// </summary>
        private List<string> GetCheckedMediaTypes()
        {
            var typeTags = new List<string>();

            for (var childIndex = 0; childIndex < _layoutMediaTypeTagContainer.ChildCount; ++childIndex)
            {
                if (_layoutMediaTypeTagContainer.GetChildAt(childIndex) is CheckBox checkBox && checkBox.Checked)
                {
                    typeTags.Add(((string) checkBox.Tag).ToLower());
                }
            }

            return typeTags;
        }

        /// <summary>
        /// Compares the raw Tag with the cache key exactly, case included, so each key maps to at
        /// most one checkbox.
        /// </summary>
        private CheckBox GetExistingTag(string tagType)
        {
            for (var childIndex = 0; childIndex < _layoutMediaTypeTagContainer.ChildCount; ++childIndex)
            {
                if (_layoutMediaTypeTagContainer.GetChildAt(childIndex) is CheckBox checkBox && ((string) checkBox.Tag) == tagType)
                {
                    return checkBox;
                }
            }

            return null;
        }

        private void SetSelectedMediaTypeCheckboxes(string mediaTypeTags, bool shouldApplyFilter = false)
        {
            SetSelectedMediaTypeCheckboxes(new[] {mediaTypeTags}, shouldApplyFilter);
        }

        /// <summary>
        /// Tags are trimmed and lowercased on both sides before comparing. The change handler is
        /// detached while Checked is set, so the filter runs at most once, at the end, and only
        /// when shouldApplyFilter is true.
        /// </summary>
        private void SetSelectedMediaTypeCheckboxes(string[] mediaTypeTags, bool shouldApplyFilter = false)
        {
            mediaTypeTags = mediaTypeTags.Select(i => i.ToLower().Trim()).ToArray();

            for (var childIndex = 0; childIndex < _layoutMediaTypeTagContainer.ChildCount; ++childIndex)
            {
                if (_layoutMediaTypeTagContainer.GetChildAt(childIndex) is CheckBox checkBox)
                {
                    var checkBoxTag = ((string) checkBox.Tag)?.Trim()?.ToLower();
                    // Checkboxes without a usable tag keep their current state.
                    if (checkBoxTag == null || checkBoxTag.Trim().Length == 0)
                    {
                        continue;
                    }

                    checkBox.CheckedChange -= MediaTypeTagCheckbox_OnCheckedChange;
                    checkBox.Checked = mediaTypeTags.Contains(checkBoxTag);
                    checkBox.CheckedChange += MediaTypeTagCheckbox_OnCheckedChange;
                }
            }

            if (shouldApplyFilter)
            {
                ApplyMediaTypeFilter();
            }
        }

        /// <summary>
        /// Rebuilds the grid from the full cache, keeping only details with at least one media
        /// file, then sorts them and replaces the adapter items. Clearing the pending flag cancels
        /// a queued debounced refresh, because this one already shows the latest cache.
        /// </summary>
        private void ApplyMediaDetailSort(SpinnerSortOptionItem sortOption)
        {
            var mediaList = MediaDetailsCache.GetInstance().GetAllItems().Where(i => i.MediaFiles?.Any() == true).ToList();
            mediaList = GetSortedMediaDetailList(mediaList, sortOption);

            _isUpdatePending = false;
            _mediaDetailsItemAdapter.SetItems(mediaList);
        }

        /// <summary>
        /// Also stores the option as current and saves it to preferences, so every sort records the
        /// user's choice. Identifier 0 sorts by rating, 1 by year and 2 by title with an
        /// alphanumeric comparer. Any exception, including a null option, and any other identifier
        /// return a copy of the list in its incoming order.
        /// </summary>
        private List<MediaDetails> GetSortedMediaDetailList(List<MediaDetails> mediaList, SpinnerSortOptionItem sortOption)
        {
            mediaList = mediaList ?? new List<MediaDetails>();

            try
            {
                _currentMediaSortOption = sortOption.Clone() as SpinnerSortOptionItem;
                _currentMediaSortOption?.SaveInPreferences("SelectedSortOption.MediaDetails");
                var alphaNumericComparer = new AlphaNumericConverter();

                switch (sortOption.ItemIdentifier)
                {
                    case 0:
                    {
                        // A missing rating counts as 0, so in descending order the ratings 7.5,
                        // none and 8.1 come out as 8.1, 7.5, none.
                        return (sortOption.IsAscending ? mediaList.OrderBy(i => i.Rating ?? 0) : mediaList.OrderByDescending(i => i.Rating ?? 0)).ToList();
                    }
                    case 1:
                    {
                        return (sortOption.IsAscending ? mediaList.OrderBy(i => i.Year ?? 0) : mediaList.OrderByDescending(i => i.Year ?? 0)).ToList();
                    }
                    case 2:
                    {
                        // A missing title sorts as the text "N/A".
                        return (sortOption.IsAscending ? mediaList.OrderBy(i => i.Title ?? "N/A", alphaNumericComparer) : mediaList.OrderByDescending(i => i.Title ?? "N/A", alphaNumericComparer)).ToList();
                    }
                }
            }
            catch
            {
            }

            return mediaList.ToList();
        }

        /// <summary>
        /// Scans only while the media category is enabled, and then either once per process for
        /// frequency modes that scan at startup, or whenever the RequiresInitialMediaScan setting
        /// asks for it. The setting is cleared before scanning so that request is used only once.
        /// </summary>
        private void StartInitialMediaScan()
        {
            if (ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
            {
                if ((IsStartupMediaScanEnabled() && !_initialScanDone) || ApplicationSettings.GetInstance().RequiresInitialMediaScan)
                {
                    ApplicationSettings.GetInstance().RequiresInitialMediaScan = false;
                    ApplyMediaScanFrequency();
                }
            }
        }

        /// <summary>
        /// Timed modes and the hybrid mode count as scanning at startup.
        /// </summary>
        private bool IsStartupMediaScanEnabled()
        {
            return ApplicationSettings.GetInstance().MediaScanFrequencyValue == (int) ApplicationSettings.MediaScanFrequency.AutomaticEvery5Minutes ||
                   ApplicationSettings.GetInstance().MediaScanFrequencyValue == (int) ApplicationSettings.MediaScanFrequency.AutomaticEvery10Minutes ||
                   ApplicationSettings.GetInstance().MediaScanFrequencyValue == (int) ApplicationSettings.MediaScanFrequency.AutomaticEvery30Minutes ||
                   ApplicationSettings.GetInstance().MediaScanFrequencyValue == (int) ApplicationSettings.MediaScanFrequency.HybridAtStartupAndOnlyAfterTransferCompletes;
        }

        /// <summary>
        /// Leaves out the hybrid mode, so timer ticks never scan in that mode, and
        /// ApplyMediaScanFrequency never starts the timer for it either.
        /// </summary>
        private bool IsTimelyMediaScanEnabled()
        {
            return ApplicationSettings.GetInstance().MediaScanFrequencyValue == (int) ApplicationSettings.MediaScanFrequency.AutomaticEvery5Minutes ||
                   ApplicationSettings.GetInstance().MediaScanFrequencyValue == (int) ApplicationSettings.MediaScanFrequency.AutomaticEvery10Minutes ||
                   ApplicationSettings.GetInstance().MediaScanFrequencyValue == (int) ApplicationSettings.MediaScanFrequency.AutomaticEvery30Minutes;
        }

        /// <summary>
        /// The scan button and the progress spinner are shown one at a time; both are hidden when
        /// the media category is disabled.
        /// </summary>
        private void ChangeScanStatus(bool scanInProgress)
        {
            if (!ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
            {
                _imgStartMediaScan.Visibility = ViewStates.Gone;
                _progressMediaScan.Visibility = ViewStates.Gone;

                return;
            }

            _imgStartMediaScan.Visibility = scanInProgress ? ViewStates.Gone : ViewStates.Visible;
            _progressMediaScan.Visibility = scanInProgress ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ImgStartMediaScan_OnClick(object sender, EventArgs e)
        {
            StartMediaScan(false);
        }

        private void Timer_OnElapsed(object sender, ElapsedEventArgs e)
        {
            StartMediaScan(true);
        }

        /// <summary>
        /// Stops the timer first so no tick fires during the scan; Instance_OnScanCompleted arms it
        /// again once the queue is empty. A timer tick in a mode without timed scans returns with
        /// the timer stopped. When StartScan reports false the queued directories are kept.
        /// </summary>
        private void StartMediaScan(bool isTimelyScan)
        {
            _timer?.Stop();

            if (!ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
            {
                _pendingDirectoriesToScan.Clear();
                return;
            }

            if (isTimelyScan && !IsTimelyMediaScanEnabled())
            {
                return;
            }

            if (MediaDetailsRetriever.Instance.StartScan(_requestIdContainer, null))
            {
                _pendingDirectoriesToScan.Clear();
            }
        }

        /// <summary>
        /// Does nothing while the recent container is hidden, which UpdateEmptyStatus does in
        /// landscape without the tablet layout and when the recent list is empty.
        /// </summary>
        private void BtnExpandRecentList_OnClick(object sender, EventArgs e)
        {
            if (_layoutRecentMediaListContainer.Visibility != ViewStates.Visible)
            {
                return;
            }

            // The new state is the opposite of the current visibility, and the label always
            // matches the visibility that results.
            _currentIsRecentsExpanded = _recyclerViewRecentList.Visibility != ViewStates.Visible;
            _recyclerViewRecentList.Visibility = _currentIsRecentsExpanded ? ViewStates.Visible : ViewStates.Gone;
            _btnExpandRecentList.Text = _recyclerViewRecentList.Visibility == ViewStates.Visible ? "Collapse" : "Expand";
        }

        private void BtnClearRecentList_OnClick(object sender, EventArgs e)
        {
            // "YES" goes on button 2, which ConfirmClearRecents_OnOptionSelected treats as the
            // clearing choice.
            _confirmClearRecents.SetMessage("Are you sure that you want to clear the recent list ?");
            _confirmClearRecents.SetButton2Text("YES");
            _confirmClearRecents.SetButton1Text("NO");
            _confirmClearRecents.Show(FragmentManager, "ClearRecentMedia");
        }

        private void SpinnerSortBy_OnOptionSelected(object sender, int index)
        {
            var adapter = _spinnerSortBy.Adapter as IconSpinnerAdapter;
            // Reads the spinner's selected position instead of the index argument, and maps it
            // back to its sort option through the adapter.
            var item = adapter?.GetSpinnerSortOption(_spinnerSortBy.SelectedItemPosition);

            ApplyMediaDetailSort(item);
        }

        /// <summary>
        /// Chooses one of four layouts. With the category disabled it shows the curtain image and
        /// setting text. With no items at all it shows the empty-library message. When filters hide
        /// every item it shows the no-match message. Otherwise it shows only the grid. AllItemCount
        /// counts every item and ItemCount only the ones left after search and tag filters.
        /// </summary>
        private void UpdateEmptyStatus()
        {
            if (ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
            {
                var allItemCount = _mediaDetailsItemAdapter?.AllItemCount ?? 0;
                var itemCount = _mediaDetailsItemAdapter?.ItemCount ?? 0;

                if (allItemCount > 0)
                {
                    _recyclerView.Visibility = ViewStates.Visible;

                    if (itemCount == 0)
                    {
                        _layoutSettingDisabled.Visibility = ViewStates.Visible;
                        _imgComplementingImage.SetBackgroundResource(Resource.Drawable.template_emptylist);
                        _imgComplementingImage.Visibility = ViewStates.Visible;
                        _txtEmptyLibrary.Text = "Couldn't find any items matching the filters.";
                        _txtEmptyLibrary.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _layoutSettingDisabled.Visibility = ViewStates.Gone;
                        _imgComplementingImage.Visibility = ViewStates.Gone;
                        _txtEmptyLibrary.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    _layoutSettingDisabled.Visibility = ViewStates.Visible;
                    _recyclerView.Visibility = ViewStates.Gone;
                    _imgComplementingImage.Visibility = ViewStates.Visible;
                    _imgComplementingImage.SetBackgroundResource(Resource.Drawable.template_emptylist);
                    _txtEmptyLibrary.Visibility = ViewStates.Visible;
                    _txtEmptyLibrary.Text = "Looks like your library is empty.";
                }

                _spinnerSortBy.Visibility = ViewStates.Visible;
                // The recent strip is shown only in portrait or with the tablet layout, and then
                // only when the recent adapter has at least one item.
                _layoutRecentMediaListContainer.Visibility = Utilities.Utilities.IsInPortraitMode(Context) || Utilities.Utilities.ShouldUseTabletLayout()
                    ? (_recentItemsAdapter?.AllItemCount ?? 0) > 0 ? ViewStates.Visible : ViewStates.Gone
                    : ViewStates.Gone;
                _layoutMediaTypeTagRow.Visibility = ViewStates.Visible;

                _txtSettingDisabledPart1.Visibility = ViewStates.Gone;
                _txtSettingDisabledPart2.Visibility = ViewStates.Gone;

                return;
            }

            _recyclerView.Visibility = ViewStates.Gone;
            _layoutSettingDisabled.Visibility = ViewStates.Visible;
            _imgComplementingImage.Visibility = ViewStates.Visible;
            _imgComplementingImage.SetBackgroundResource(Resource.Drawable.template_graycurtain);
            _txtEmptyLibrary.Visibility = ViewStates.Gone;
            _txtSettingDisabledPart1.Visibility = ViewStates.Visible;
            _txtSettingDisabledPart2.Visibility = ViewStates.Visible;
            _layoutRecentMediaListContainer.Visibility = ViewStates.Gone;
            _spinnerSortBy.Visibility = ViewStates.Gone;
            _layoutMediaTypeTagRow.Visibility = ViewStates.Gone;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts a directory scan at once when the retriever is idle; otherwise queues the
        /// directory unless an equal one is already waiting. Nothing happens while the media
        /// category is disabled.
        /// </summary>
        public void AddMediaScanRequest(Directory directoryToScan)
        {
            if (!ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
            {
                return;
            }

            if (!MediaDetailsRetriever.Instance.IsScanInProgress)
            {
                MediaDetailsRetriever.Instance.StartScan(_requestIdContainer, directoryToScan);
            }
            else if (!_pendingDirectoriesToScan.Contains(directoryToScan))
            {
                _pendingDirectoriesToScan.Add(directoryToScan);
            }
        }

        /// <summary>
        /// Reads the frequency from settings and casts the stored integer to the enum.
        /// </summary>
        public void ApplyMediaScanFrequency(bool triggerScan = true)
        {
            ApplyMediaScanFrequency((ApplicationSettings.MediaScanFrequency) ApplicationSettings.GetInstance().MediaScanFrequencyValue, triggerScan);
        }

        /// <summary>
        /// Stops the timer first and restarts it only for the timed modes, at 300000, 600000 or
        /// 1800000 ms (5, 10 or 30 minutes). Any other mode leaves it stopped. With
        /// triggerInitialScan a full scan starts as well, and on success the pending queue is
        /// cleared.
        /// </summary>
        public void ApplyMediaScanFrequency(ApplicationSettings.MediaScanFrequency frequency, bool triggerInitialScan = true)
        {
            // _timer is created in OnCreateView, so calls made before the view exists do nothing.
            if (_timer == null)
            {
                return;
            }

            _timer.Stop();

            if (!ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
            {
                return;
            }

            if (frequency == ApplicationSettings.MediaScanFrequency.AutomaticEvery5Minutes)
            {
                _timer.Interval = 300000;
                _timer.Start();
            }
            else if (frequency == ApplicationSettings.MediaScanFrequency.AutomaticEvery10Minutes)
            {
                _timer.Interval = 600000;
                _timer.Start();
            }
            else if (frequency == ApplicationSettings.MediaScanFrequency.AutomaticEvery30Minutes)
            {
                _timer.Interval = 1800000;
                _timer.Start();
            }

            if (triggerInitialScan && MediaDetailsRetriever.Instance.StartScan(_requestIdContainer, null))
            {
                _pendingDirectoriesToScan.Clear();
            }
        }

        /// <summary>
        /// Scan events may arrive off the UI thread, so the indicator change is posted to it.
        /// </summary>
        private void Instance_OnScanStarted(object sender, EventArgs e)
        {
            Activity?.RunOnUiThread(() => { ChangeScanStatus(true); });
        }

        /// <summary>
        /// Marks the startup scan as done and shows the scan button again. If directories are
        /// queued, it starts the oldest one; otherwise it arms the timer for the current frequency
        /// without scanning, since passing true here would start one scan after another.
        /// </summary>
        private void Instance_OnScanCompleted(object sender, EventArgs e)
        {
            Activity?.RunOnUiThread(() =>
            {
                _initialScanDone = true;
                ChangeScanStatus(false);

                if (!ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
                {
                    _timer.Stop();
                    _pendingDirectoriesToScan.Clear();
                    return;
                }

                if (_pendingDirectoriesToScan.Any())
                {
                    Directory directory = _pendingDirectoriesToScan[0];
                    _pendingDirectoriesToScan.RemoveAt(index: 0);
                    MediaDetailsRetriever.Instance.StartScan(_requestIdContainer, directory);
                }
                else
                {
                    ApplyMediaScanFrequency(false);
                }
            });
        }

        /// <summary>
        /// Arms the timer without a scan, then lets StartInitialMediaScan decide whether a startup
        /// scan is due.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            ApplyMediaScanFrequency(false);
            StartInitialMediaScan();
        }

        public override void OnStop()
        {
            base.OnStop();
            // No timed scans run while the fragment is stopped; OnStart arms the timer again.
            _timer?.Stop();
        }

        /// <summary>
        /// Undoes the static subscriptions made in OnCreate, because static events would otherwise
        /// keep this fragment reachable.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            MediaDetailsCache.OnMediaDetailAdded -= MediaDetailsCache_OnMediaDetailAdded;
            MediaDetailsCache.OnMediaDetailRemoved -= MediaDetailsCache_OnMediaDetailRemoved;
            MediaDetails.OnVideosRemoved -= MediaDetails_OnVideosRemoved;
        }

        public override void OnResume()
        {
            // Both adapters are rebuilt from the caches on every resume, so changes made while
            // paused appear. The subscriptions below are removed again in OnPause.
            base.OnResume();
            LoadMediaDetails();
            LoadRecentItems();

            MediaDetailsRetriever.Instance.OnScanStarted -= Instance_OnScanStarted;
            MediaDetailsRetriever.Instance.OnScanCompleted -= Instance_OnScanCompleted;
            RecentlyPlayedMediaCache.OnMediaDetailAdded -= RecentlyPlayedMediaCache_OnMediaDetailAdded;
            RecentlyPlayedMediaCache.OnMediaDetailRemoved -= RecentlyPlayedMediaCache_OnMediaDetailRemoved;
            RecentlyPlayedMediaCache.OnRecentlyPlayedMediaListUpdated -= RecentlyPlayedMediaCache_OnRecentlyPlayedMediaListUpdated;
            MediaDetails.OnWatchedStatusUpdated -= MediaDetails_OnWatchedStatusUpdated;

            MediaDetailsRetriever.Instance.OnScanStarted += Instance_OnScanStarted;
            MediaDetailsRetriever.Instance.OnScanCompleted += Instance_OnScanCompleted;
            RecentlyPlayedMediaCache.OnMediaDetailAdded += RecentlyPlayedMediaCache_OnMediaDetailAdded;
            RecentlyPlayedMediaCache.OnMediaDetailRemoved += RecentlyPlayedMediaCache_OnMediaDetailRemoved;
            RecentlyPlayedMediaCache.OnRecentlyPlayedMediaListUpdated += RecentlyPlayedMediaCache_OnRecentlyPlayedMediaListUpdated;
            MediaDetails.OnWatchedStatusUpdated += MediaDetails_OnWatchedStatusUpdated;
            _confirmClearRecents.OnOptionSelected += ConfirmClearRecents_OnOptionSelected;

            ChangeScanStatus(MediaDetailsRetriever.Instance.IsScanInProgress);
            UpdateEmptyStatus();

            _btnExpandRecentList.Text = _recyclerViewRecentList.Visibility == ViewStates.Visible ? "Collapse" : "Expand";
        }

        /// <summary>
        /// Builds a new grid adapter from the filtered, sorted cache and applies the stored search
        /// text and tag filter to it before attaching it. PopulateMediaTypeTags then adds
        /// checkboxes for any new media types.
        /// </summary>
        private void LoadMediaDetails()
        {
            _isUpdatePending = false;

            var mediaList = MediaDetailsCache.GetInstance().GetAllItems().Where(i => i.MediaFiles?.Any() == true).ToList();
            mediaList = GetSortedMediaDetailList(mediaList, _currentMediaSortOption);

            _mediaDetailsItemAdapter = new MediaDetailsItemAdapter((AppCompatActivity) Activity, _recyclerView, Resource.Layout.list_item_media_details_rounded, mediaList);
            _mediaDetailsItemAdapter.Filter(_searchString, true);
            _mediaDetailsItemAdapter.SetMediaTypeTagFilter(_currentSelectedTags, true);
            _mediaDetailsItemAdapter.OnItemSelected += MediaDetailsItemAdapter_OnItemSelected;
            _recyclerView.SetAdapter(_mediaDetailsItemAdapter);

            PopulateMediaTypeTags();
        }

        private void LoadRecentItems()
        {
            // Uses the cache's current order without sorting.
            var recentList = RecentlyPlayedMediaCache.GetInstance().GetAllItems().ToList();

            _recentItemsAdapter = new RecentlyPlayedItemAdapter((AppCompatActivity) Activity, _recyclerView, Resource.Layout.list_item_recent, recentList);
            _recentItemsAdapter.OnItemSelected += RecentItemsAdapter_OnItemSelected;
            _recentItemsAdapter.OnItemLongClicked += RecentItemsAdapter_OnItemLongClicked;
            _recyclerViewRecentList.RemoveItemDecoration(_spacingDecoration);
            _recyclerViewRecentList.AddItemDecoration(_spacingDecoration);
            _recyclerViewRecentList.SetAdapter(_recentItemsAdapter);

            UpdateEmptyStatus();
        }

        /// <summary>
        /// Returns early while the tag row is hidden, which happens when the category is disabled.
        /// For each media-type key from the cache it reuses the checkbox whose Tag matches or
        /// creates one, then sets its label. Finally it records the keys and applies the tag
        /// filter.
        /// </summary>
        private void PopulateMediaTypeTags()
        {
            if (_layoutMediaTypeTagRow.Visibility != ViewStates.Visible)
            {
                return;
            }

            var paddingTopBottom = Utilities.Utilities.ConvertDpToPixels(8);
            var paddingLeftRight = Utilities.Utilities.ConvertDpToPixels(14);

            var allMediaCount = MediaDetailsCache.GetInstance().GetMediaCounts();
            var spaceWidth = Utilities.Utilities.ConvertDpToPixels(10);
            // Stops a Space from being added before the first key. For keys "movie" and "tv" on an
            // empty row the result is checkbox, space, checkbox.
            var skipSpace = true;

            foreach (var pair in allMediaCount)
            {
                var chkTag = GetExistingTag(pair.Key);

                if (chkTag == null)
                {
                    if (!skipSpace)
                    {
                        var space = new Space(Context);
                        space.LayoutParameters = new LinearLayout.LayoutParams(spaceWidth, ViewGroup.LayoutParams.MatchParent);
                        _layoutMediaTypeTagContainer.AddView(space);
                    }

                    var tagLayoutLp = new global::Android.Support.V7.Widget.LinearLayoutCompat.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) {Gravity = (int) GravityFlags.Center};
                    chkTag = new CheckBox(Context);
                    chkTag.SetTextSize(ComplexUnitType.Dip, 12);
                    chkTag.SetBackgroundResource(Resource.Drawable.layout_round_corner_media_type_filter_tag);
                    chkTag.SetTextColor(VersionIndependantUtils.GetColorStateList(Context, Resource.Color.selector_media_type_tag_text));
                    chkTag.SetPadding(paddingLeftRight, paddingTopBottom, paddingLeftRight, paddingTopBottom);
                    chkTag.SetButtonDrawable(2131099740);
                    chkTag.LayoutParameters = tagLayoutLp;
                    chkTag.Tag = pair.Key;
                    // New checkboxes start checked when their key is among the restored tags,
                    // which keeps a filter chosen before recreation.
                    chkTag.Checked = _currentSelectedTags.Contains(pair.Key);
                    chkTag.CheckedChange += MediaTypeTagCheckbox_OnCheckedChange;

                    _layoutMediaTypeTagContainer.AddView(chkTag);
                    Utilities.Utilities.SetDefaultFormalTypeface(chkTag);
                }

                // Labels are title-cased with the current culture and pluralized with Humanizer,
                // so "movie" becomes "Movies". Existing checkboxes are relabelled as well.
                chkTag.SetText(Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(pair.Key).Pluralize() ?? "", TextView.BufferType.Normal);

                skipSpace = false;
            }

            // Kept for the bundle; ApplyMediaTypeFilter then rebuilds the selected tags from the
            // checkboxes.
            _currentAvailableMediaTypeTags = allMediaCount.Select(i => i.Key).ToList();
            ApplyMediaTypeFilter();
        }

        public override void OnPause()
        {
            // Removes exactly the handlers that OnResume added, so events never reach a paused
            // fragment.
            base.OnPause();

            MediaDetailsRetriever.Instance.OnScanStarted -= Instance_OnScanStarted;
            MediaDetailsRetriever.Instance.OnScanCompleted -= Instance_OnScanCompleted;
            RecentlyPlayedMediaCache.OnMediaDetailAdded -= RecentlyPlayedMediaCache_OnMediaDetailAdded;
            RecentlyPlayedMediaCache.OnMediaDetailRemoved -= RecentlyPlayedMediaCache_OnMediaDetailRemoved;
            RecentlyPlayedMediaCache.OnRecentlyPlayedMediaListUpdated -= RecentlyPlayedMediaCache_OnRecentlyPlayedMediaListUpdated;
            MediaDetails.OnWatchedStatusUpdated -= MediaDetails_OnWatchedStatusUpdated;
            _confirmClearRecents.OnOptionSelected -= ConfirmClearRecents_OnOptionSelected;
        }

        public override void OnSearchFilterChanged(string filterText)
        {
            base.OnSearchFilterChanged(filterText);

            // Stored so LoadMediaDetails can apply it again when the adapter is rebuilt.
            _searchString = filterText;
            _mediaDetailsItemAdapter?.Filter(filterText, true);
            UpdateEmptyStatus();
        }

        public override void OnMovedIntoFragment()
        {
            base.OnMovedIntoFragment();

            // The scan state or settings may have changed while another page was shown, so both
            // are refreshed.
            ChangeScanStatus(MediaDetailsRetriever.Instance.IsScanInProgress);
            UpdateEmptyStatus();
        }

        private void MediaDetailsItemAdapter_OnItemSelected(object sender, MediaDetails e)
        {
            OnMediaDetailItemChosen?.Invoke(this, e);
        }

        private void RecentItemsAdapter_OnItemSelected(object sender, RecentlyPlayedMedia item)
        {
            OnRecentMediaItemSelected?.Invoke(this, item);
        }

        private void RecentItemsAdapter_OnItemLongClicked(object sender, RecentlyPlayedMedia item)
        {
            // A long press only shows the file name, or "Unknown" when the item has no file.
            Utilities.Utilities.ShowToast(Context, item.File?.FileName ?? "Unknown", ToastLength.Long);
        }

        /// <summary>
        /// Any change to the recent cache rebuilds the whole strip through the list-updated
        /// handler.
        /// </summary>
        private void RecentlyPlayedMediaCache_OnMediaDetailAdded(object sender, RecentlyPlayedMedia item)
        {
            RecentlyPlayedMediaCache_OnRecentlyPlayedMediaListUpdated(sender, EventArgs.Empty);
        }

        private void RecentlyPlayedMediaCache_OnMediaDetailRemoved(object sender, RecentlyPlayedMedia item)
        {
            RecentlyPlayedMediaCache_OnRecentlyPlayedMediaListUpdated(sender, EventArgs.Empty);
        }

        private void RecentlyPlayedMediaCache_OnRecentlyPlayedMediaListUpdated(object sender, EventArgs item)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Reloads the full list from the cache on the UI thread, re-attaches the divider
                // exactly once and refreshes the placeholders, which may show or hide the strip.
                var recentList = RecentlyPlayedMediaCache.GetInstance().GetAllItems().ToList();
                _recyclerViewRecentList.RemoveItemDecoration(_spacingDecoration);
                _recyclerViewRecentList.AddItemDecoration(_spacingDecoration);
                _recentItemsAdapter.SetItems(recentList);
                UpdateEmptyStatus();
            });
        }

        private void MediaDetails_OnWatchedStatusUpdated(object sender, bool e)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (sender is MediaDetails mediaDetails)
                {
                    // Finds the row by ImdbId in the filtered list, since the adapter rows follow
                    // the filtered order, and redraws only that row.
                    var position = _mediaDetailsItemAdapter.GetFilteredItems().FindIndex(i => i.ImdbId == mediaDetails.ImdbId);
                    _mediaDetailsItemAdapter.Update(position);
                }
            });
        }

        private void ConfirmClearRecents_OnOptionSelected(object sender, ConfirmDialog.DialogResult result)
        {
            switch (result)
            {
                // "NO" and the back button only close the dialog.
                case ConfirmDialog.DialogResult.Button1:
                case ConfirmDialog.DialogResult.BackButton:
                {
                    _confirmClearRecents.Dismiss();
                    break;
                }
                case ConfirmDialog.DialogResult.Button2:
                {
                    _confirmClearRecents.Dismiss();
                    // Button 2 ("YES") clears every recently played item before the toast is
                    // shown.
                    RecentlyPlayedMediaCache.GetInstance().ClearAll();
                    Utilities.Utilities.ShowToast(Context, $"Recent List Cleared", ToastLength.Long);
                    break;
                }
            }
        }

        private void MediaTypeTagCheckbox_OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ApplyMediaTypeFilter();
        }

        /// <summary>
        /// The checked boxes are the source of truth: they replace _currentSelectedTags, which is
        /// what gets saved and used to pre-check new checkboxes.
        /// </summary>
        private void ApplyMediaTypeFilter()
        {
            var checkedValues = _currentSelectedTags = GetCheckedMediaTypes().ToArray();
            _mediaDetailsItemAdapter?.SetMediaTypeTagFilter(checkedValues, true);

            UpdateEmptyStatus();
        }

        /// <summary>
        /// Looks for an existing dialog under two tags each, one of which matches the tag used when
        /// this fragment shows it ("ShowInformDialog" and "ClearRecentMedia"). Otherwise it creates
        /// a new dialog. Any other type returns null.
        /// </summary>
        private DialogFragment GetPreviouslyCreatedDialog<T>()
        {
            if (typeof(T) == typeof(InformDialog))
            {
                var dialog = Activity?.SupportFragmentManager.FindFragmentByTag("ShowInfoDialog")
                             ?? Activity?.SupportFragmentManager.FindFragmentByTag("ShowInformDialog") ?? new InformDialog();
                return (DialogFragment) dialog;
            }

            if (typeof(T) == typeof(ConfirmDialog))
            {
                var dialog = Activity?.SupportFragmentManager.FindFragmentByTag("ShowConfirmDialog")
                             ?? Activity?.SupportFragmentManager.FindFragmentByTag("ClearRecentMedia") ?? new ConfirmDialog();
                return (DialogFragment) dialog;
            }

            return null;
        }


        /// <summary>
        /// The Trash option is blocked unless the account has trash enabled; an unknown account setting
        /// counts as disabled. Returning true marks the selection as handled.
        /// </summary>
        public override bool OnDrawerItemSelected(ListView lstDrawer, int optionSelected)
        {
            // The message is shown under the tag that GetPreviouslyCreatedDialog searches, so the
            // same dialog is reused after recreation.
            if (optionSelected == (int)PutIoViewType.Trash)
            {
                var trashSetting = Entities.Account.AccountDetails?.AccountSettingDetails?.TrashEnabled;
                if (trashSetting != true)
                {
                    _informDialog.SetMessage($"Please enable the 'Move deleted files to trash' option (Put.io Website > Settings) to access this page.");
                    _informDialog.Show(Activity?.SupportFragmentManager, "ShowInformDialog");
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
