/*
 * Prepares the items fragment for use and tears its subscriptions down again. Initialize reuses
 * any dialog the support fragment manager still holds under one of its known tags, or makes a new
 * one, then builds the sort options, the floating button colour animator and the refresh timer,
 * and hooks the fragment's handlers to the adapters, views and dialogs. OnResume rebuilds the
 * list's layout manager to suit the current view type. OnStop stops the timer and detaches the
 * fragment's handlers from the static entity events, the upload cache and the download manager, so
 * those long-lived sources stop calling into a stopped fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hardware;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Humanizer.Localisation;

using Java.IO;

using Newtonsoft.Json;

using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

using xdm;

using DownloadManager = xdm.DownloadManager;
using File = Put.Io.Client.Android.Code.Classes.Entities.File;
using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        /// <summary>
        /// Order matters here. Dialogs are fetched before their OnOptionSelected hooks are
        /// attached. _fabMain must already exist because the animator targets it. SetupSortOptions
        /// must fill _lstSortOptions before the adapter is built and before First() is called,
        /// since First() throws InvalidOperationException on an empty list.
        /// </summary>
        private void Initialize()
        {

            // When a dialog survived activity recreation, FindFragmentByTag returns that live
            // instance. The handlers attached below then land on the dialog the user can still
            // see, not on a new copy that was never shown.
            _loadingDialog = (LoadingDialog) GetPreviouslyCreatedDialog<LoadingDialog>();
            _fileNameInputDialog = (InputDialog) GetPreviouslyCreatedDialog<InputDialog>();
            _confirmDialog = (ConfirmDialog) GetPreviouslyCreatedDialog<ConfirmDialog>();
            _informDialog = (InformDialog) GetPreviouslyCreatedDialog<InformDialog>();
            _multiOptionDialog = (MultiOptionDialog) GetPreviouslyCreatedDialog<MultiOptionDialog>();
            _itemInformationDialog = (ItemInformationDialog) GetPreviouslyCreatedDialog<ItemInformationDialog>();
            _torrentUploadMethodsDialog = (TorrentUploadMethodsDialog) GetPreviouslyCreatedDialog<TorrentUploadMethodsDialog>();
            _remoteFolderBrowser = (RemoteFolderBrowserDialog) GetPreviouslyCreatedDialog<RemoteFolderBrowserDialog>();
            _localFileBrowser = (LocalFileBrowserDialog) GetPreviouslyCreatedDialog<LocalFileBrowserDialog>();
            _downloadLinkDialog = (DownloadLinksDialog) GetPreviouslyCreatedDialog<DownloadLinksDialog>();
            _shareFileDialog = (ShareFileDialog) GetPreviouslyCreatedDialog<ShareFileDialog>();
            _selectFriendsDialog = (SelectFriendsDialog) GetPreviouslyCreatedDialog<SelectFriendsDialog>();

            // A fresh list on every call; SetupSortOptions fills it before anything reads it.
            _lstSortOptions = new List<SpinnerSortOptionItem>();

            // The interval is 5000 ms. The timer is not started here; only its Elapsed handler is
            // attached further down. System.Timers.Timer raises Elapsed on a thread-pool thread,
            // not the UI thread.
            _timer = new System.Timers.Timer(5000);
            // Animates _fabMain's backgroundTint from appColorDark to colorAccent as a packed int
            // colour. The Update handler below applies each frame's value through SetButtonTint.
            _floatingButtonColorAnimator = ObjectAnimator.OfInt(_fabMain, "backgroundTint", VersionIndependantUtils.GetColor(Activity, Resource.Color.appColorDark),
                VersionIndependantUtils.GetColor(Activity, Resource.Color.colorAccent));

            SetupSortOptions();

            _floatingButtonColorAnimator.SetDuration(250);
            // Without ArgbEvaluator the two packed ARGB ints would be interpolated as plain
            // numbers, giving unrelated colours between the endpoints. The evaluator blends each
            // channel separately.
            _floatingButtonColorAnimator.SetEvaluator(new ArgbEvaluator());
            _floatingButtonColorAnimator.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs args) =>
            {
                // AnimatedValue holds the current blended colour as an int, which is wrapped in a
                // single-state ColorStateList for the tint.
                int color = (int)args.Animation.AnimatedValue;
                VersionIndependantUtils.SetButtonTint(_fabMain, ColorStateList.ValueOf(new Color(color)));
            };

            // Enabled while being configured; the end of this method turns it off again while the
            // loading overlay is shown.
            _layoutSwipeRefresh.Enabled = true;
            _layoutSwipeRefresh.SetProgressBackgroundColorSchemeResource(Resource.Color.appColorDark);

            // The adapter is kept in _sortOptionsAdapter and attached to the spinner at the same
            // time. It wraps the list SetupSortOptions has just filled.
            _spnSortBy.Adapter = _sortOptionsAdapter = new IconSpinnerAdapter(_spnSortBy, _lstSortOptions);
            _spnSortBy.SetPopupBackgroundDrawable(null);


            // Each of the four list kinds keeps its own sort choice. The ?? keeps a choice that is
            // already set and falls back to the first option only when the field is null.
            _currentFileSortOption = _currentFileSortOption ?? _lstSortOptions.First();
            _currentTransferSortOption = _currentTransferSortOption ?? _lstSortOptions.First();
            _currentUploadSortOption = _currentUploadSortOption ?? _lstSortOptions.First();
            _currentTrashSortOption = _currentTrashSortOption ?? _lstSortOptions.First();

            _chkSelectAll.Click += ChkSelectAll_OnClick;

            _layoutSwipeRefresh.Refresh += LayoutSwipeRefresh_OnRefresh;

            // Every adapter's click, long-press and selection events go to handlers specific to
            // that list kind. Selection state stays per list this way.
            _fileItemAdapter.OnItemClick += FileItemAdapter_OnItemClick;
            _fileItemAdapter.OnItemLongPressed += FileItemAdapter_OnItemLongPressed;
            _fileItemAdapter.OnItemSelected += FileItemAdapter_OnItemSelected;

            _transferItemAdapter.OnItemClick += TransferItemAdapter_OnItemClick;
            _transferItemAdapter.OnItemLongPressed += TransferItemAdapter_OnItemLongPressed;
            _transferItemAdapter.OnItemSelected += TransferItemAdapter_OnItemSelected;
            // Transfer and upload rows also offer a jump to the resulting file, handled separately
            // from a plain row click.
            _transferItemAdapter.OnGoToFileClicked += TransferItemAdapter_OnGoToFileClicked;

            _uploadItemAdapter.OnItemClick += UploadItemAdapter_OnItemClick;
            _uploadItemAdapter.OnItemLongPressed += UploadItemAdapter_OnItemLongPressed;
            _uploadItemAdapter.OnItemSelected += UploadItemAdapter_OnItemSelected;
            _uploadItemAdapter.OnGoToFileClicked += UploadItemAdapter_OnGoToFileClicked;

            _downloadItemAdapter.OnItemClick += DownloadItemAdapter_OnItemClick;
            _downloadItemAdapter.OnItemLongPressed += DownloadItemAdapter_OnItemLongPressed;
            _downloadItemAdapter.OnItemSelected += DownloadItemAdapter_OnItemSelected;
            // For downloads the adapter's generic item action is routed to the open-file handler.
            _downloadItemAdapter.OnItemAction += DownloadItemAdapter_OnOpenFileClicked;

            _trashFileItemAdapter.OnItemClick += TrashFileItemAdapter_OnItemClick;
            _trashFileItemAdapter.OnItemLongPressed += TrashFileItemAdapter_OnItemLongPressed;
            _trashFileItemAdapter.OnItemSelected += TrashFileItemAdapter_OnItemSelected;


            _lblViewTitle.LongClick += LblViewTitle_OnLongClick;
            _imgBackButton.Click += ImgBackButton_OnClick;

            _spnSortBy.OnOptionSelected += SpnSortBy_OnOptionSelected;

            // Only dialogs that return a user choice get a handler here. The loading, inform,
            // item-information and download-link dialogs are fetched but get no OnOptionSelected
            // hook.
            _fileNameInputDialog.OnOptionSelected += FileNameInputDialog_OnOptionSelected;
            _remoteFolderBrowser.OnOptionSelected += RemoteFolderBrowser_OnOptionSelected;
            _localFileBrowser.OnOptionSelected += LocalFileBrowser_OnOptionSelected;
            // One ConfirmDialog instance serves every confirmation tag listed in
            // GetPreviouslyCreatedDialog, so this single handler receives all of their answers.
            _confirmDialog.OnOptionSelected += RemoveOrMoveFileConfirmDialog_OnOptionSelected;
            _multiOptionDialog.OnOptionSelected += MultiOptionDialog_OnOptionSelected;
            _torrentUploadMethodsDialog.OnOptionSelected += TorrentUploadMethodsDialog_OnOptionSelected;
            _shareFileDialog.OnOptionSelected += ShareFileDialog_OnOptionSelected;
            _selectFriendsDialog.OnOptionSelected += SelectFriendsDialog_OnOptionSelected;

            _fabMain.FocusChange += FabMain_OnFocusChange;
            _fabMain.Click += FabMain_OnClick;

            // Elapsed runs off the UI thread, so any view work inside Timer_OnElapsed has to be
            // marshalled back to it.
            _timer.Elapsed += Timer_OnElapsed;
            _spnSortBy.SetPopupBackgroundDrawable(null);
            // Pull-to-refresh stays off while the loading overlay below is visible.
            _layoutSwipeRefresh.Enabled = false;

            // Clearing first drops any fade still in progress, so the fade-in restarts from the
            // beginning instead of clashing with it. Setting Visible keeps the overlay shown once
            // the animation ends.
            _layoutLoading.ClearAnimation();
            _layoutLoading.StartAnimation(_alphaAnimationIn);
            _layoutLoading.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Picks a grid only for the file view when the tablet layout applies; every other case
        /// gets a vertical list. Any exception is swallowed, so a failure here never breaks
        /// OnResume.
        /// </summary>
        private void UpdateMainLayoutManager()
        {
            try
            {
                // The manager is replaced on each call rather than reused, so a switch between
                // grid and list takes effect at once.
                _layoutManager = _currentViewType == PutIoViewType.File && Utilities.Utilities.ShouldUseTabletLayout()
                    ? new CustomGridLayoutManager(Context, 400, GridLayoutManager.Vertical, false)
                    : new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);

                // If the list view does not exist yet, only the field is updated and nothing is
                // attached.
                _lstFileList?.SetLayoutManager(_layoutManager);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, so the layout follows the current view type and the tablet
            // check after the fragment returns to the foreground.
            UpdateMainLayoutManager();
        }

        public override void OnStop()
        {
            base.OnStop();

            // The null-conditional covers a stop that happens before Initialize has created the
            // timer.
            _timer?.Stop();

            // These are static or singleton events, which would otherwise keep this fragment
            // reachable and keep invoking its handlers after it stops.
            Directory.OnFileListReceived -= Directory_OnFileListReceived;
            Directory.OnDirectoryCreated -= Directory_OnDirectoryCreated;
            Directory.OnFilesDeleted -= Directory_OnFilesDeleted;
            Directory.OnFilesMovedOut -= Directory_OnFilesMovedOut;
            Directory.OnFilesMovedIn -= Directory_OnFilesMovedIn;
            Directory.OnTransferUploaded -= Directory_OnTransferUploaded;
            Directory.OnFileUploaded -= Directory_OnFileUploaded;
            Transfer.OnAllTransferDetailsReceivedEventHandler -= Transfer_OnAllTransferDetailsReceivedEventHandler;
            Transfer.OnTransferAddedEventHandler -= Transfer_OnTransferAddedEventHandler;
            Transfer.OnTransfersRemovedEventHandler -= Transfer_OnTransfersRemovedEventHandler;
            Transfer.OnAllTransfersCleared -= Transfer_OnAllTransfersCleared;
            File.OnFileDownloadLinkReceived -= File_OnFileDownloadLinkReceived;
            File.OnFileRenamed -= File_OnFileRenamed;
            File.OnFileSharedPublicly -= File_OnFileSharedPublicly;
            File.OnFileShared -= File_OnFileShared;
            File.OnFileDeleted -= File_OnFileDeleted;
            Zip.OnZipCreated -= Zip_OnZipCreated;
            Zip.OnZipDetailsReceived -= Zip_OnZipDetailsReceived;
            Trash.OnTrashListReceived -= Trash_OnTrashListReceived;
            SearchHelper.OnSearchResultsReceived -= SearchHelper_OnSearchResultsReceived;
            UploadCache.GetInstance().OnFileUploadStatusChanged -= UploadCache_OnFileUploadStatusChanged;
            UploadCache.GetInstance().OnFileUploaded -= UploadCache_OnFileUploaded;
            UploadCache.GetInstance().OnTransferUploaded -= UploadCache_OnTransferUploaded;
            DownloadManager.Instance.OnDownloadAdded -= DownloadManager_OnDownloadAdded;
            DownloadManager.Instance.OnDownloadStarted -= DownloadManager_OnDownloadStarted;
            DownloadManager.Instance.OnDownloadCancelled -= DownloadManager_OnDownloadCancelled;
            DownloadManager.Instance.OnDownloadErrorOccurred -= DownloadManager_OnDownloadErrorOccurred;
            DownloadManager.Instance.OnDownloadProgressChanged -= DownloadManager_OnDownloadProgressChanged;
            DownloadManager.Instance.OnDownloadCompleted -= DownloadManager_OnDownloadCompleted;
            DownloadManager.Instance.OnDownloadRemoved -= DownloadManagerOnDownloadRemoved;
            DownloadManager.Instance.OnDownloadStopped -= DownloadManager_OnDownloadStopped;
            DownloadManager.Instance.OnDownloadResumed -= DownloadManager_OnDownloadResumed;
            DownloadManager.Instance.OnOpenRequestError -= DownloadManager_OnOpenRequestError;
        }

        /// <summary>
        /// The download manager can raise this error off the UI thread, and toasts must be shown on
        /// it. If the fragment is detached, Activity is null and nothing is logged or shown.
        /// </summary>
        private void DownloadManager_OnOpenRequestError(object sender, Exception exception)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Only two exception types get a log entry and a toast; any other exception falls
                // through the switch with no effect.
                switch (exception)
                {
                    // Raised when no installed app can handle the open intent for the file's type.
                    case global::Android.Content.ActivityNotFoundException nfEx:
                        Logger.Instance.Log("Failed to open the file since there are not activities capable of opening an intent with these requirements.", nfEx);
                        Utilities.Utilities.ShowToast(Context, "Looks like you don't have a app capable of opening this file.", ToastLength.Long);
                        break;
                    case System.IO.FileNotFoundException fNfEx:
                        Logger.Instance.Log("Failed to open the file since the file does not exist.", fNfEx);
                        // The exception's own message is shown to the user as-is.
                        Utilities.Utilities.ShowToast(Context, fNfEx.Message, ToastLength.Long);
                        break;
                }
            });
        }


        /// <summary>
        /// Finds a dialog of type T that the support fragment manager still holds under any of the
        /// tags that type is shown with. The tags are tried in the order listed and the first match
        /// wins; if none match, a new instance is returned. Each tag must belong to a fragment of
        /// type T, or the cast in Initialize throws. For any T not listed here, the method returns
        /// null.
        /// </summary>
        private global::Android.Support.V4.App.DialogFragment GetPreviouslyCreatedDialog<T>()
        {
            if (typeof(T) == typeof(MultiOptionDialog))
            {
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("SelectMultipleFileDownloadMode")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("SelectMultipleDownloadLinkMode")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("ItemsFragmentView.ShareFilesSelectReceiverType")
                        ?? new MultiOptionDialog());
            }
            
            if (typeof(T) == typeof(ConfirmDialog))
            {
                // Every confirmation prompt in the fragment is shown under one of these tags,
                // which is why a single instance can stand in for all of them.
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("ShowConfirmDialog")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("RemoveCancelledFile")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("CleanAllTransfers")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("CleanAllUploads")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("CleanAllDownloads")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("RemoveFiles")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("RemoveUploads")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("RemoveDownloads")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("RemoveTransfers")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("ResumeDownloads")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("PauseDownloads")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("ConfirmClearTrash")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("ConfirmRestoreSelectedTrash")
                        ?? new ConfirmDialog());
            }

            if (typeof(T) == typeof(LoadingDialog))
            {
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("CreatingDownloadLink")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("UploadingTorrentAsTransfer")
                        ?? new LoadingDialog());
            }

            if (typeof(T) == typeof(InformDialog))
            {
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("ShowInfoDialog")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("ShowInformDialog")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("DefaultInformationDialog")
                        ?? new InformDialog());
            }

            if (typeof(T) == typeof(InputDialog))
            {
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("FolderTitleRenameNameInput")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("FolderNameForNewFolder")
                        ?? Activity.SupportFragmentManager.FindFragmentByTag("FolderRenameNameInput")
                        ?? new InputDialog());
            }

            if (typeof(T) == typeof(ItemInformationDialog))
            {
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("ShowItemDetails") 
                        ?? new ItemInformationDialog());
            }

            if (typeof(T) == typeof(TorrentUploadMethodsDialog))
            {
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("TorrentAddingMethodsDialog")
                        ?? new TorrentUploadMethodsDialog());
            }
    
            if (typeof(T) == typeof(RemoteFolderBrowserDialog))
            {
                // A new browser starts from _rootDirectory, so that field must be set before
                // Initialize runs. A restored dialog keeps its own state instead.
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("RemoteFolderListing")
                        ?? new RemoteFolderBrowserDialog(_rootDirectory));
            }

            if (typeof(T) == typeof(LocalFileBrowserDialog))
            {
                // Every storage path string becomes a Java.IO.File for the new browser's starting
                // points. The list is built even when a saved dialog is found and the list goes
                // unused.
                Java.IO.File[] initialStorageLocations = Utilities.Utilities.GetAllStorageLocations(Application.Context).Select(i => new Java.IO.File(i)).ToArray();

                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("UploadFile")
                        ?? new LocalFileBrowserDialog(null, initialStorageLocations));
            }

            if (typeof(T) == typeof(DownloadLinksDialog))
            {
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("ShowDownloadLinkDialog")
                        ?? new DownloadLinksDialog());
            }

            if (typeof(T) == typeof(ShareFileDialog))
            {
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("ShowSelectedShareFileDialog")
                        ?? new ShareFileDialog());
            }

            if (typeof(T) == typeof(SelectFriendsDialog))
            {
                return (global::Android.Support.V4.App.DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("ItemsFragmentView.ShareFilesSelectReceivers")
                        ?? new SelectFriendsDialog());
            }

            // Reached only for a type with no branch above; Initialize's cast then yields a null
            // field.
            return null;
        }
    }
}
