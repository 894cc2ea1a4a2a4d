/*
 * Switches the fragment's single list between the files, transfers, uploads, downloads and trash
 * views, and picks the action buttons that go with each view and selection. SetupDrawerStates
 * builds one OptionDrawerState per DrawerState and stores each in the DrawerStateCache singleton.
 * ShowAndUpdateDrawer then picks one of those DrawerState values from _currentViewType and the
 * selection count, and passes it to the main activity. The PrepareFor methods set
 * _currentViewType, swap the adapter on _lstFileList, and show or skip the loading overlay.
 * ShowLoading, HideLoading and UpdateEmptyStatus keep the overlay and the empty label from showing
 * at the same time. SetupSortOptions must run before RecoveryPreviousSortOptions, because the
 * second reads the list the first fills.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Humanizer;
using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using File = Put.Io.Client.Android.Code.Classes.Entities.File;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        #region private methods

        #region setup states

        /// <summary>
        /// Builds 21 drawer states: six for views with nothing selected, eight for a single
        /// selected item and seven for several. Each button gets the fragment's context, an icon, a
        /// label and a click handler, attached in the order written here. Several handlers are
        /// shared across views. For example, FabDeleteSelectedItems_OnClick serves file, transfer,
        /// upload and download removal, so it cannot assume which list is showing.
        /// </summary>
        private void SetupDrawerStates()
        {
            // Nothing is selected in the file list. This is the only state that offers Create
            // Folder.
            OptionDrawerState normalFileView = new OptionDrawerState(DrawerState.NormalFileView);
            normalFileView.AttachButtonState(this.Context, Resource.Drawable.ic_file_upload_black_24dp, "Upload File",
                FabUploadFile_OnClick);
            normalFileView.AttachButtonState(this.Context, Resource.Drawable.ic_attach_file_black_24dp,
                "Upload Torrent", FadAddTorrent_OnClick);
            normalFileView.AttachButtonState(this.Context, Resource.Drawable.ic_create_new_folder_black_24dp,
                "Create Folder", FabCreateDirectory_OnClick);

            // The Clear Completed Transfers button uses FabCleanAllItems_OnClick, the same handler
            // that the upload states label Clean All Uploads.
            OptionDrawerState normalTransferView = new OptionDrawerState(DrawerState.NormalTransferView);
            normalTransferView.AttachButtonState(this.Context, Resource.Drawable.ic_file_upload_black_24dp,
                "Upload File", FabUploadFile_OnClick);
            normalTransferView.AttachButtonState(this.Context, Resource.Drawable.ic_attach_file_black_24dp,
                "Upload Torrent", FadAddTorrent_OnClick);
            normalTransferView.AttachButtonState(this.Context, Resource.Drawable.ic_clean_room_black_24dp,
                "Clear Completed Transfers", FabCleanAllItems_OnClick);

            // With nothing selected, the uploads view offers only the two upload buttons and no
            // cleanup action.
            OptionDrawerState normalUploadView = new OptionDrawerState(DrawerState.NormalUploadView);
            normalUploadView.AttachButtonState(this.Context, Resource.Drawable.ic_file_upload_black_24dp, "Upload File",
                FabUploadFile_OnClick);
            normalUploadView.AttachButtonState(this.Context, Resource.Drawable.ic_attach_file_black_24dp,
                "Upload Torrent", FadAddTorrent_OnClick);

            // The downloads view with nothing selected has a single button.
            OptionDrawerState normalDownloadsView = new OptionDrawerState(DrawerState.NormalDownloadsView);
            normalDownloadsView.AttachButtonState(this.Context, Resource.Drawable.ic_clean_room_black_24dp,
                "Clear All Downloads", FabClearDownloads_OnClick);

            // The trash view with nothing selected has one button, wired to FabEmptyTrash_OnClick.
            OptionDrawerState trashView = new OptionDrawerState(DrawerState.NormalTrashView);
            trashView.AttachButtonState(this.Context, Resource.Drawable.ic_restore_from_trash_black_24dp,
                "Empty Trash", FabEmptyTrash_OnClick);

            // Used while a file search is active. It repeats the two upload buttons of the uploads
            // view and leaves out Create Folder.
            OptionDrawerState normalSearchView = new OptionDrawerState(DrawerState.NormalFileViewSearching);
            normalSearchView.AttachButtonState(this.Context, Resource.Drawable.ic_file_upload_black_24dp, "Upload File",
                FabUploadFile_OnClick);
            normalSearchView.AttachButtonState(this.Context, Resource.Drawable.ic_attach_file_black_24dp,
                "Upload Torrent", FadAddTorrent_OnClick);

            // Exactly one file is selected and it is not an archive. These six buttons are the
            // only per-file set that includes Rename File without Extract File.
            OptionDrawerState fileSelectionForOne = new OptionDrawerState(DrawerState.FileSelectionForOne);
            fileSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp, "Delete File",
                FabDeleteSelectedItems_OnClick);
            fileSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_drive_file_move_black_24dp,
                "Move File", FabMoveSelectedFiles_OnClick);
            fileSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_cloud_download_black_24dp,
                "Download Link(s)", FabGetDownloadLinks_OnClick);
            fileSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_name_edit_black_24dp, "Rename File",
                FabRenameSelectedFile_OnClick);
            fileSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_download_black_24dp, "Download File",
                FabDownloadSelectedFile_OnClick);
            fileSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_share_black_24dp, "Share File",
                FabShareSelectedFile_OnClick);

            // Chosen instead of FileSelectionForOne when the single selected file has
            // FileType.Archive. It has the same six buttons in the same order, with Extract File
            // added last.
            OptionDrawerState fileSelectionForArchive = new OptionDrawerState(DrawerState.FileSelectionForArchive);
            fileSelectionForArchive.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Delete File", FabDeleteSelectedItems_OnClick);
            fileSelectionForArchive.AttachButtonState(this.Context, Resource.Drawable.ic_drive_file_move_black_24dp,
                "Move File", FabMoveSelectedFiles_OnClick);
            fileSelectionForArchive.AttachButtonState(this.Context, Resource.Drawable.ic_cloud_download_black_24dp,
                "Download Link(s)", FabGetDownloadLinks_OnClick);
            fileSelectionForArchive.AttachButtonState(this.Context, Resource.Drawable.ic_name_edit_black_24dp,
                "Rename File", FabRenameSelectedFile_OnClick);
            fileSelectionForArchive.AttachButtonState(this.Context, Resource.Drawable.ic_download_black_24dp,
                "Download File", FabDownloadSelectedFile_OnClick);
            fileSelectionForArchive.AttachButtonState(this.Context, Resource.Drawable.ic_share_black_24dp, "Share File",
                FabShareSelectedFile_OnClick);
            fileSelectionForArchive.AttachButtonState(this.Context, Resource.Drawable.ic_unarchive_black_24dp,
                "Extract File", FabExtractSelectedFile_OnClick);

            // A single selected transfer can be removed, or completed transfers can be cleared
            // through the same handler as the normal transfers view.
            OptionDrawerState transferSelectionForOne = new OptionDrawerState(DrawerState.TransferSelectionForOne);
            transferSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Remove Transfer", FabDeleteSelectedItems_OnClick);
            transferSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_clean_room_black_24dp,
                "Clear Completed Transfers", FabCleanAllItems_OnClick);

            OptionDrawerState uploadSelectionForOne = new OptionDrawerState(DrawerState.UploadSelectionForOne);
            uploadSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Remove Upload", FabDeleteSelectedItems_OnClick);
            uploadSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_clean_room_black_24dp,
                "Clean All Uploads", FabCleanAllItems_OnClick);

            // Used for one selected download that ShowAndUpdateDrawer finds neither paused nor
            // ongoing, so only removal is offered.
            OptionDrawerState downloadSelectionForOne = new OptionDrawerState(DrawerState.DownloadSelectionForOne);
            downloadSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Remove Download", FabDeleteSelectedItems_OnClick);

            // One selected download that is paused. Resume comes first, then Remove.
            OptionDrawerState stoppedDownloadSelectionForOne =
                new OptionDrawerState(DrawerState.StoppedDownloadSelectionForOne);
            stoppedDownloadSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_play_black_24dp,
                "Resume Download", FabResumeSelectedDownloads_OnClick);
            stoppedDownloadSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Remove Download", FabDeleteSelectedItems_OnClick);

            // One selected download that is still running. Stop comes first, then Remove.
            OptionDrawerState ongoingDownloadSelectionForOne =
                new OptionDrawerState(DrawerState.OngoingDownloadSelectionForOne);
            ongoingDownloadSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_stopwatch_black_24dp,
                "Stop Download", FabStopSelectedDownloads_OnClick);
            ongoingDownloadSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Remove Download", FabDeleteSelectedItems_OnClick);

            // The single-item trash state uses the same two handlers, FabRestoreTrash_OnClick and
            // FabDeleteTrash_OnClick, as the multi-item trash state.
            OptionDrawerState trashSelectionForOne = new OptionDrawerState(DrawerState.TrashSelectionForOne);
            trashSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_restore_black_24dp, "Restore Files",
                FabRestoreTrash_OnClick);
            trashSelectionForOne.AttachButtonState(this.Context, Resource.Drawable.ic_clean_room_black_24dp,
                "Delete Files", FabDeleteTrash_OnClick);

            // Several files are selected. Rename File is left out here and there is no archive
            // variant, so Extract File is offered only when exactly one archive is selected.
            OptionDrawerState fileSelection = new OptionDrawerState(DrawerState.FileSelection);
            fileSelection.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp, "Delete Files",
                FabDeleteSelectedItems_OnClick);
            fileSelection.AttachButtonState(this.Context, Resource.Drawable.ic_drive_file_move_black_24dp, "Move Files",
                FabMoveSelectedFiles_OnClick);
            fileSelection.AttachButtonState(this.Context, Resource.Drawable.ic_cloud_download_black_24dp,
                "Download Link(s)", FabGetDownloadLinks_OnClick);
            fileSelection.AttachButtonState(this.Context, Resource.Drawable.ic_download_black_24dp, "Download Files",
                FabDownloadSelectedFile_OnClick);
            fileSelection.AttachButtonState(this.Context, Resource.Drawable.ic_share_black_24dp, "Share Files",
                FabShareSelectedFile_OnClick);

            OptionDrawerState transferSelection = new OptionDrawerState(DrawerState.TransferSelection);
            transferSelection.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Remove Transfers", FabDeleteSelectedItems_OnClick);
            transferSelection.AttachButtonState(this.Context, Resource.Drawable.ic_clean_room_black_24dp,
                "Clear Completed Transfers", FabCleanAllItems_OnClick);

            OptionDrawerState uploadSelection = new OptionDrawerState(DrawerState.UploadSelection);
            uploadSelection.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp, "Remove Uploads",
                FabDeleteSelectedItems_OnClick);
            uploadSelection.AttachButtonState(this.Context, Resource.Drawable.ic_clean_room_black_24dp,
                "Clean All Uploads", FabCleanAllItems_OnClick);

            OptionDrawerState downloadSelection = new OptionDrawerState(DrawerState.DownloadSelection);
            downloadSelection.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Remove Downloads", FabDeleteSelectedItems_OnClick);

            // Several selected downloads that are all paused get Resume plus Remove. The ongoing
            // and mixed cases follow in the same way.
            OptionDrawerState stoppedDownloadSelection = new OptionDrawerState(DrawerState.StoppedDownloadSelection);
            stoppedDownloadSelection.AttachButtonState(this.Context, Resource.Drawable.ic_play_black_24dp,
                "Resume Downloads", FabResumeSelectedDownloads_OnClick);
            stoppedDownloadSelection.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Remove Downloads", FabDeleteSelectedItems_OnClick);

            OptionDrawerState ongoingDownloadSelection = new OptionDrawerState(DrawerState.OngoingDownloadSelection);
            ongoingDownloadSelection.AttachButtonState(this.Context, Resource.Drawable.ic_stopwatch_black_24dp,
                "Stop Downloads", FabStopSelectedDownloads_OnClick);
            ongoingDownloadSelection.AttachButtonState(this.Context, Resource.Drawable.ic_db_remove_black_24dp,
                "Remove Downloads", FabDeleteSelectedItems_OnClick);

            OptionDrawerState trashSelection = new OptionDrawerState(DrawerState.TrashSelection);
            trashSelection.AttachButtonState(this.Context, Resource.Drawable.ic_restore_black_24dp, "Restore Files",
                FabRestoreTrash_OnClick);
            trashSelection.AttachButtonState(this.Context, Resource.Drawable.ic_clean_room_black_24dp, "Delete Files",
                FabDeleteTrash_OnClick);

            // Each state is registered under its own State property, so the key always matches the
            // state it maps to. Every DrawerState that ShowAndUpdateDrawer can choose, except
            // Unknown, has an entry here.
            DrawerStateCache.GetInstance().AddDrawerState(normalFileView.State, normalFileView);
            DrawerStateCache.GetInstance().AddDrawerState(normalTransferView.State, normalTransferView);
            DrawerStateCache.GetInstance().AddDrawerState(normalUploadView.State, normalUploadView);
            DrawerStateCache.GetInstance().AddDrawerState(normalDownloadsView.State, normalDownloadsView);
            DrawerStateCache.GetInstance().AddDrawerState(trashView.State, trashView);
            DrawerStateCache.GetInstance().AddDrawerState(normalSearchView.State, normalSearchView);

            DrawerStateCache.GetInstance().AddDrawerState(fileSelectionForOne.State, fileSelectionForOne);
            DrawerStateCache.GetInstance().AddDrawerState(fileSelectionForArchive.State, fileSelectionForArchive);
            DrawerStateCache.GetInstance().AddDrawerState(transferSelectionForOne.State, transferSelectionForOne);
            DrawerStateCache.GetInstance().AddDrawerState(uploadSelectionForOne.State, uploadSelectionForOne);
            DrawerStateCache.GetInstance().AddDrawerState(downloadSelectionForOne.State, downloadSelectionForOne);
            DrawerStateCache.GetInstance()
                .AddDrawerState(stoppedDownloadSelectionForOne.State, stoppedDownloadSelectionForOne);
            DrawerStateCache.GetInstance()
                .AddDrawerState(ongoingDownloadSelectionForOne.State, ongoingDownloadSelectionForOne);
            DrawerStateCache.GetInstance().AddDrawerState(trashSelectionForOne.State, trashSelectionForOne);

            DrawerStateCache.GetInstance().AddDrawerState(fileSelection.State, fileSelection);
            DrawerStateCache.GetInstance().AddDrawerState(transferSelection.State, transferSelection);
            DrawerStateCache.GetInstance().AddDrawerState(uploadSelection.State, uploadSelection);
            DrawerStateCache.GetInstance().AddDrawerState(downloadSelection.State, downloadSelection);
            DrawerStateCache.GetInstance().AddDrawerState(stoppedDownloadSelection.State, stoppedDownloadSelection);
            DrawerStateCache.GetInstance().AddDrawerState(ongoingDownloadSelection.State, ongoingDownloadSelection);
            DrawerStateCache.GetInstance().AddDrawerState(trashSelection.State, trashSelection);
        }

        /// <summary>
        /// Fills _lstSortOptions from the sort_options string array. Each entry is split at '|';
        /// its first part and second part, both trimmed, go to the SpinnerSortOptionItem
        /// constructor. Each entry must contain at least one '|', or the access to itemParts[1]
        /// throws. Any parts after the second are ignored.
        /// </summary>
        private void SetupSortOptions()
        {
            // The list is created lazily. If it already holds items, the method returns at once,
            // so calling it again does not add duplicate options.
            if (_lstSortOptions == null)
                _lstSortOptions = new List<SpinnerSortOptionItem>();

            if (_lstSortOptions.Any())
                return;

            string[] sortOptionItems = Resources.GetStringArray(Resource.Array.sort_options);
            for (int i = 0; i < sortOptionItems.Length; i++)
            {
                string[] itemParts = sortOptionItems[i].Split('|');
                // The array index i becomes ItemIdentifier. SetSortOption relies on this when it
                // passes ItemIdentifier to the spinner as a position; for example, the third array
                // entry gets identifier 2 and spinner position 2. Every option starts as
                // Descending.
                _lstSortOptions.Add(new SpinnerSortOptionItem(itemParts[0].Trim(), itemParts[1].Trim(), i,
                    SpinnerSortOptionItem.SortOrder.Descending));
            }
        }

        /// <summary>
        /// Restores the saved sort choice for the file, transfer, upload and trash views from four
        /// preference keys. The downloads view has no key here. This needs SetupSortOptions to have
        /// run first, since _lstSortOptions is read without a null check.
        /// </summary>
        private void RecoveryPreviousSortOptions()
        {
            // If nothing is saved under a key, RecoverFromPreferences returns false and that
            // view's current option is left unchanged.
            if (SpinnerSortOptionItem.RecoverFromPreferences("SelectedSortOption.FileSort", out int previousOptionFile,
                out SpinnerSortOptionItem.SortOrder sortOrderFile))
            {
                // The saved identifier is looked up in the option list. If no option has that
                // identifier, FirstOrDefault returns null, the field becomes null, and the
                // null-conditional call on the next line skips SetSortOrder.
                _currentFileSortOption = (_lstSortOptions.FirstOrDefault(i => i.ItemIdentifier == previousOptionFile)
                    ?.Clone() as SpinnerSortOptionItem);
                // The saved sort order is applied to the object returned by Clone, not to the
                // entry found in _lstSortOptions.
                _currentFileSortOption?.SetSortOrder(sortOrderFile);
            }

            if (SpinnerSortOptionItem.RecoverFromPreferences("SelectedSortOption.TransferSort",
                out int previousOptionTransfer, out SpinnerSortOptionItem.SortOrder sortOrderTransfer))
            {
                _currentTransferSortOption =
                    (_lstSortOptions.FirstOrDefault(i => i.ItemIdentifier == previousOptionTransfer)?.Clone() as
                        SpinnerSortOptionItem);
                _currentTransferSortOption?.SetSortOrder(sortOrderTransfer);
            }

            if (SpinnerSortOptionItem.RecoverFromPreferences("SelectedSortOption.UploadSort", out int previousOptionUpload,
                out SpinnerSortOptionItem.SortOrder sortOrderUpload))
            {
                _currentUploadSortOption =
                    (_lstSortOptions.FirstOrDefault(i => i.ItemIdentifier == previousOptionUpload)?.Clone() as
                        SpinnerSortOptionItem);
                _currentUploadSortOption?.SetSortOrder(sortOrderUpload);
            }

            if (SpinnerSortOptionItem.RecoverFromPreferences("SelectedSortOption.TrashSort", out int previousOptionTrash,
                out SpinnerSortOptionItem.SortOrder sortOrderTrash))
            {
                _currentTrashSortOption =
                    (_lstSortOptions.FirstOrDefault(i => i.ItemIdentifier == previousOptionTrash)?.Clone() as
                        SpinnerSortOptionItem);
                _currentTrashSortOption?.SetSortOrder(sortOrderTrash);
            }
        }

        #endregion

        #endregion

        #region user interface

        /// <summary>
        /// Shows the empty label only when the list for the current view has no items and the
        /// loading overlay is not visible. For example, with 0 trash items and the overlay Gone,
        /// the label reads "Your Trash Folder is Empty"; with 0 items while loading, it stays
        /// hidden.
        /// </summary>
        private void UpdateEmptyStatus()
        {
            int allItemCount = 0;

            if (_currentViewType == PutIoViewType.File)
                allItemCount = _fileItemAdapter.AllItemCount;
            else if (_currentViewType == PutIoViewType.Transfers)
                allItemCount = _transferItemAdapter.AllItemCount;
            else if (_currentViewType == PutIoViewType.Uploads)
                allItemCount = _uploadItemAdapter.AllItemCount;
            else if (_currentViewType == PutIoViewType.Downloads)
                allItemCount = _downloadItemAdapter.AllItemCount;
            else if (_currentViewType == PutIoViewType.Trash)
                allItemCount = _trashFileItemAdapter.AllItemCount;

            // The count is taken before the text is chosen. Any view type not matched above leaves
            // allItemCount at 0.
            bool shouldShow = _layoutLoading.Visibility != ViewStates.Visible && allItemCount == 0;

            // The file view shows different text while search mode is on, so an empty search
            // result does not read as an empty folder.
            if (_currentViewType == PutIoViewType.File)
                _lblEmptyStatus.Text = IsInSearchMode ? "No search result" : "No files whatsoever!";
            else if (_currentViewType == PutIoViewType.Transfers)
                _lblEmptyStatus.Text = "No transfers whatsoever!";
            else if (_currentViewType == PutIoViewType.Uploads)
                _lblEmptyStatus.Text = "No uploads whatsoever!";
            else if (_currentViewType == PutIoViewType.Downloads)
                _lblEmptyStatus.Text = "The downloads folder is empty.";
            else if (_currentViewType == PutIoViewType.Trash)
                _lblEmptyStatus.Text = "Your Trash Folder is Empty";
            else
            {
                // Unmatched view types clear the text and force the label hidden, even though
                // their count of 0 would otherwise have shown it.
                _lblEmptyStatus.Text = "";
                shouldShow = false;
            }

            _lblEmptyStatus.Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
            _lblEmptyStatus.Invalidate();
        }

        /// <summary>
        /// Moves the spinner and the adapter to the given option without running the user-selection
        /// logic.
        /// </summary>
        private void SetSortOption(SpinnerSortOptionItem item)
        {
            // Both event paths are detached before changing the selection, so this programmatic
            // SetSelection does not fire SpnSortBy_OnOptionSelected as if the user had chosen.
            // Reattaching afterwards restores normal handling for later user picks.
            _spnSortBy.OnOptionSelected -= SpnSortBy_OnOptionSelected;
            _sortOptionsAdapter.DisconnectSpinnerEvents();

            // ItemIdentifier serves as the spinner position. This holds because SetupSortOptions
            // assigns each option's array index as its identifier.
            _spnSortBy.SetSelection(item.ItemIdentifier);
            _sortOptionsAdapter.SelectItem(item);

            _sortOptionsAdapter.ConnectSpinnerEvents();
            _spnSortBy.OnOptionSelected += SpnSortBy_OnOptionSelected;
        }

        /// <summary>
        /// Shows the shared loading dialog with a title and body. If the dialog is already added to
        /// a fragment manager, the call does nothing, so it never opens twice.
        /// </summary>
        private void ShowLoadingDialog(string title, string content)
        {
            if (_loadingDialog.IsAdded) return;

            DisplayMetrics metrics = Resources.DisplayMetrics;

            _loadingDialog.SetTitle(title);
            _loadingDialog.SetContent(content);
            // The fragment tag is always "CreatingDownloadLink", whatever title is passed in.
            _loadingDialog.Show(Activity.SupportFragmentManager, "CreatingDownloadLink");

            // The width is six sevenths of the screen width in pixels, using integer division. For
            // example, 1080 px gives 6480 / 7 = 925 px. The height wraps the content. The size is
            // set after Show.
            _loadingDialog.SetSize((6 * metrics.WidthPixels) / 7, ViewGroup.LayoutParams.WrapContent);
        }

        /// <summary>
        /// Shows _informDialog with the message. Callers can pass their own tag to tell separate
        /// dialogs apart in the fragment manager.
        /// </summary>
        private void ShowInformation(string messageContent, string tag = "DefaultInformationDialog")
        {
            _informDialog.SetMessage(messageContent);
            _informDialog.Show(Activity.SupportFragmentManager, tag);
        }

        /// <summary>
        /// Turns on the loading overlay with a fade-in.
        /// </summary>
        private void ShowLoading()
        {
            // Swipe-to-refresh is disabled while the overlay shows, so a pull gesture cannot start
            // another load. HideLoading turns it back on.
            _layoutSwipeRefresh.Enabled = false;

            // The overlay is made visible before UpdateEmptyStatus runs, so that check sees
            // loading in progress and hides the empty label.
            _layoutLoading.Visibility = ViewStates.Visible;

            UpdateEmptyStatus();

            // Any running animation is cleared first, so the fade-in always restarts from its
            // beginning.
            _layoutLoading.ClearAnimation();
            _layoutLoading.StartAnimation(_alphaAnimationIn);
        }

        /// <summary>
        /// Ends loading: re-enables swipe-to-refresh, stops the refresh spinner, hides the overlay
        /// and its visual container, and re-evaluates the empty label.
        /// </summary>
        private void HideLoading()
        {
            _layoutSwipeRefresh.Enabled = true;
            _layoutSwipeRefresh.Refreshing = false;

            _layoutLoading.ClearAnimation();
            // The fade-out starts only if the overlay was visible, so hiding an already hidden
            // overlay does not animate it.
            if (_layoutLoading.Visibility == ViewStates.Visible)
                _layoutLoading.StartAnimation(_alphaAnimationOut);
            _layoutLoading.Visibility = ViewStates.Gone;
            _layoutLoadingVisualContainer.Visibility = ViewStates.Gone;

            // This runs after the overlay is set to Gone, so the empty label can appear if the
            // current list has no items.
            UpdateEmptyStatus();
        }

        /// <summary>
        /// Dismisses the loading dialog. Any exception from Dismiss is caught and discarded, so
        /// callers can invoke this whether or not the dialog is showing.
        /// </summary>
        private void HideLoadingDialog()
        {
            try
            {
                _loadingDialog.Dismiss();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches the list to the files view and starts the loading overlay. Swipe-to-refresh is
        /// enabled even when the method returns early. If the files view is already active, nothing
        /// else happens unless force is true, which lets the title, overlay and adapter be
        /// refreshed for the same view type.
        /// </summary>
        private void PrepareForFileRetrieval(bool force = false)
        {
            _layoutSwipeRefresh.Enabled = true;

            if (_currentViewType == PutIoViewType.File && !force)
                return;

            // _currentViewType is assigned first, so the later calls in this method that read it
            // work with the new view.
            _currentViewType = PutIoViewType.File;

            _chkSelectAll.Checked = false;
            UpdateSelectAllStatus();

            string[] messages = Resources.GetStringArray(Resource.Array.common_loading_messages);
            // The Random is seeded with the current second, 0 to 59, and the index is Next()
            // modulo the array length. For example, a draw of 17 with 5 messages picks index 2.
            // The array must not be empty, since a modulo by zero length throws.
            string randomLoadingMessage = messages[new Random(DateTime.Now.Second).Next() % messages.Length];

            // The title is "Your Files" when no directory is set or the current directory has the
            // root's Id; otherwise it is the folder's name. _rootDirectory is read only when
            // _currentDirectory is not null.
            _lblViewTitle.Text = _currentDirectory == null
                                 || _currentDirectory.Id == _rootDirectory.Id
                ? "Your Files"
                : _currentDirectory.FileName;
            _lblLoadingMesssage.Text = randomLoadingMessage;

            // The loading visual container shows only when the file adapter has no items yet, so a
            // reload over existing items keeps them in view.
            _layoutLoadingVisualContainer.Visibility =
                _fileItemAdapter.ItemCount == 0 ? ViewStates.Visible : ViewStates.Gone;

            // The PutIoViewType value is cast to int to select the matching drawer entry, then
            // passed whole as the current view type.
            _mainActivity.SetSelectedDrawerOption((int)PutIoViewType.File);
            _mainActivity.SetCurrentViewType(PutIoViewType.File);

            // The overlay is shown before the adapter is swapped, then the layout manager is
            // updated. NotifyDataSetChanged makes the list redraw with the adapter just set.
            ShowLoading();

            UpdateMainLayoutManager();
            _lstFileList.SetAdapter(_fileItemAdapter);
            _lstFileList.GetAdapter().NotifyDataSetChanged();
        }

        /// <summary>
        /// Follows the same steps as PrepareForFileRetrieval for transfers, but has no force
        /// option: a repeat call while transfers are showing only re-enables swipe-to-refresh.
        /// </summary>
        private void PrepareForTransferRetrieval()
        {
            _layoutSwipeRefresh.Enabled = true;

            if (_currentViewType == PutIoViewType.Transfers)
                return;

            _currentViewType = PutIoViewType.Transfers;

            _chkSelectAll.Checked = false;
            UpdateSelectAllStatus();

            string[] messages = Resources.GetStringArray(Resource.Array.transfer_loading_messages);
            string randomLoadingMessage = messages[new Random(DateTime.Now.Second).Next() % messages.Length];

            _lblViewTitle.Text = "Transfers";
            _lblLoadingMesssage.Text = randomLoadingMessage;

            _layoutLoadingVisualContainer.Visibility =
                _transferItemAdapter.ItemCount == 0 ? ViewStates.Visible : ViewStates.Gone;

            _mainActivity.SetSelectedDrawerOption((int)PutIoViewType.Transfers);
            _mainActivity.SetCurrentViewType(PutIoViewType.Transfers);

            ShowLoading();

            UpdateMainLayoutManager();
            _lstFileList.SetAdapter(_transferItemAdapter);
            _lstFileList.GetAdapter().NotifyDataSetChanged();
        }

        /// <summary>
        /// Switches to the uploads list. Unlike the retrieval views, it disables swipe-to-refresh
        /// and never shows the loading overlay, because nothing is fetched here.
        /// </summary>
        private void PrepareForUploads()
        {
            // This runs before the early return, so swipe-to-refresh stays disabled even when the
            // uploads view was already active.
            _layoutSwipeRefresh.Enabled = false;

            if (_currentViewType == PutIoViewType.Uploads)
                return;

            _currentViewType = PutIoViewType.Uploads;

            _chkSelectAll.Checked = false;
            UpdateSelectAllStatus();

            _lblViewTitle.Text = "Uploads";

            // The loading visual container is hidden outright rather than depending on the
            // adapter's item count.
            _layoutLoadingVisualContainer.Visibility = ViewStates.Gone;

            _mainActivity.SetSelectedDrawerOption((int)PutIoViewType.Uploads);
            _mainActivity.SetCurrentViewType(PutIoViewType.Uploads);

            UpdateMainLayoutManager();
            _lstFileList.SetAdapter(_uploadItemAdapter);
            _lstFileList.GetAdapter().NotifyDataSetChanged();
        }

        /// <summary>
        /// Works like PrepareForUploads for the downloads list: no refresh gesture, no loading
        /// overlay and no loading message.
        /// </summary>
        private void PrepareForDownloads()
        {
            _layoutSwipeRefresh.Enabled = false;

            if (_currentViewType == PutIoViewType.Downloads)
                return;

            _currentViewType = PutIoViewType.Downloads;

            _chkSelectAll.Checked = false;
            UpdateSelectAllStatus();

            _lblViewTitle.Text = "Downloads";

            _layoutLoadingVisualContainer.Visibility = ViewStates.Gone;

            _mainActivity.SetSelectedDrawerOption((int)PutIoViewType.Downloads);
            _mainActivity.SetCurrentViewType(PutIoViewType.Downloads);

            UpdateMainLayoutManager();
            _lstFileList.SetAdapter(_downloadItemAdapter);
            _lstFileList.GetAdapter().NotifyDataSetChanged();
        }

        /// <summary>
        /// Works like PrepareForTransferRetrieval for trash, drawing its random message from
        /// trash_loading_messages and showing the overlay while trash loads.
        /// </summary>
        private void PrepareForTrashRetrieval()
        {
            _layoutSwipeRefresh.Enabled = true;

            if (_currentViewType == PutIoViewType.Trash)
                return;

            _currentViewType = PutIoViewType.Trash;

            _chkSelectAll.Checked = false;
            UpdateSelectAllStatus();

            string[] messages = Resources.GetStringArray(Resource.Array.trash_loading_messages);
            string randomLoadingMessage = messages[new Random(DateTime.Now.Second).Next() % messages.Length];

            _lblViewTitle.Text = "Trash";
            _lblLoadingMesssage.Text = randomLoadingMessage;

            _layoutLoadingVisualContainer.Visibility =
                _trashFileItemAdapter.ItemCount == 0 ? ViewStates.Visible : ViewStates.Gone;

            _mainActivity.SetSelectedDrawerOption((int)PutIoViewType.Trash);
            _mainActivity.SetCurrentViewType(PutIoViewType.Trash);

            ShowLoading();

            UpdateMainLayoutManager();
            _lstFileList.SetAdapter(_trashFileItemAdapter);
            _lstFileList.GetAdapter().NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns the selection count from the adapter of the current view.
        /// </summary>
        private int GetNumberOfItemsSelected()
        {
            if (_currentViewType == PutIoViewType.File)
                return _fileItemAdapter.SelectedFileCount;
            else if (_currentViewType == PutIoViewType.Transfers)
                return _transferItemAdapter.SelectedTransferCount;
            else if (_currentViewType == PutIoViewType.Uploads)
                return _uploadItemAdapter.SelectedUploadCount;
            else if (_currentViewType == PutIoViewType.Downloads)
                return _downloadItemAdapter.SelectedItemCount;
            else if (_currentViewType == PutIoViewType.Trash)
                return _trashFileItemAdapter.SelectedFileCount;
            // Any view type not matched above falls back to the file adapter's count.
            return _fileItemAdapter.SelectedFileCount;
        }

        /// <summary>
        /// Returns the total item count of the current view's adapter; unmatched view types fall
        /// back to the file adapter, as in GetNumberOfItemsSelected.
        /// </summary>
        private int GetNumberOfItems()
        {
            if (_currentViewType == PutIoViewType.File)
                return _fileItemAdapter.AllItemCount;
            else if (_currentViewType == PutIoViewType.Transfers)
                return _transferItemAdapter.AllItemCount;
            else if (_currentViewType == PutIoViewType.Uploads)
                return _uploadItemAdapter.AllItemCount;
            else if (_currentViewType == PutIoViewType.Downloads)
                return _downloadItemAdapter.AllItemCount;
            else if (_currentViewType == PutIoViewType.Trash)
                return _trashFileItemAdapter.AllItemCount;
            return _fileItemAdapter.AllItemCount;
        }

        /// <summary>
        /// Reports whether the current view's adapter has any selected item.
        /// </summary>
        private bool IsAnyItemSelected()
        {
            return GetNumberOfItemsSelected() != 0;
        }

        /// <summary>
        /// The expanded flag lives in the main button's Tag. If the Tag is unset, it is first
        /// stored as false and false is returned, so later reads find a value.
        /// </summary>
        private bool IsFloatingButtonExpanded()
        {
            return _fabMain.Tag != null ? (bool) _fabMain.Tag : (bool) (_fabMain.Tag = false);
        }

        /// <summary>
        /// Forwards the chosen state to the main activity, which shows the matching drawer options.
        /// </summary>
        private void ShowDrawer(DrawerState expectedState)
        {
            _mainActivity.ShowDrawerOptions(expectedState);
        }

        /// <summary>
        /// Picks the drawer state from two inputs: how many items are selected (more than one,
        /// exactly one, or none) and _currentViewType. For example, three selected downloads that
        /// are all paused give StoppedDownloadSelection. One selected archive in the files view
        /// gives FileSelectionForArchive. A view type not matched in any branch leaves the state as
        /// Unknown.
        /// </summary>
        private void ShowAndUpdateDrawer()
        {
            int numberOfItemSelected = GetNumberOfItemsSelected();

            DrawerState expectedState = DrawerState.Unknown;
            // For downloads, the paused check comes before the ongoing check. Only when the
            // selection is neither all paused nor all ongoing does it fall back to the plain
            // download state with Remove only.
            if (numberOfItemSelected > 1)
            {
                if (_currentViewType == PutIoViewType.File)
                    expectedState = DrawerState.FileSelection;
                else if (_currentViewType == PutIoViewType.Transfers)
                    expectedState = DrawerState.TransferSelection;
                else if (_currentViewType == PutIoViewType.Uploads)
                    expectedState = DrawerState.UploadSelection;
                else if (_currentViewType == PutIoViewType.Downloads)
                    expectedState = AreAllSelectedDownloadsPaused()
                        ? DrawerState.StoppedDownloadSelection
                        : AreAllSelectedDownloadsOngoing()
                            ? DrawerState.OngoingDownloadSelection
                            : DrawerState.DownloadSelection;
                else if (_currentViewType == PutIoViewType.Trash)
                    expectedState = DrawerState.TrashSelection;
            }
            else if (numberOfItemSelected == 1)
            {
                // With one file selected, Any over SelectedFiles is true only when that file's
                // type is Archive, which adds the Extract button.
                if (_currentViewType == PutIoViewType.File)
                    expectedState = _fileItemAdapter.SelectedFiles.Any(i => i.TypeOfFile == FileType.Archive)
                        ? DrawerState.FileSelectionForArchive
                        : DrawerState.FileSelectionForOne;
                else if (_currentViewType == PutIoViewType.Transfers)
                    expectedState = DrawerState.TransferSelectionForOne;
                else if (_currentViewType == PutIoViewType.Uploads)
                    expectedState = DrawerState.UploadSelectionForOne;
                else if (_currentViewType == PutIoViewType.Downloads)
                    expectedState = AreAllSelectedDownloadsPaused()
                        ? DrawerState.StoppedDownloadSelectionForOne
                        : AreAllSelectedDownloadsOngoing()
                            ? DrawerState.OngoingDownloadSelectionForOne
                            : DrawerState.DownloadSelectionForOne;
                else if (_currentViewType == PutIoViewType.Trash)
                    expectedState = DrawerState.TrashSelectionForOne;
            }
            else
            {
                // A count of zero, or anything below one, lands here. The files view also depends
                // on search mode to choose the searching variant.
                if (_currentViewType == PutIoViewType.File)
                    expectedState = IsInSearchMode ? DrawerState.NormalFileViewSearching : DrawerState.NormalFileView;
                else if (_currentViewType == PutIoViewType.Transfers)
                    expectedState = DrawerState.NormalTransferView;
                else if (_currentViewType == PutIoViewType.Uploads)
                    expectedState = DrawerState.NormalUploadView;
                else if (_currentViewType == PutIoViewType.Downloads)
                    expectedState = DrawerState.NormalDownloadsView;
                else if (_currentViewType == PutIoViewType.Trash)
                    expectedState = DrawerState.NormalTrashView;
            }

            // ShowDrawer is called even when the state is Unknown.
            ShowDrawer(expectedState);
        }

        #endregion
    }
}
