/*
 * Handles the fragment's actions and lifecycle overrides: floating-button taps on selected files
 * and trash, dialog results for torrent uploads and sharing, back navigation, state saving,
 * permission results, search, timers and drawer switches between the Files, Transfers, Uploads,
 * Downloads and Trash views. Most handlers read the selection from the adapter for the current
 * view, show a loading dialog, then start an asynchronous request tagged with one of the
 * `_requestId…` holders, whose responses are handled elsewhere. The `_currentViewType` field
 * steers back presses, search, timer refreshes and drawer switches. Many handlers end by clearing
 * the selection and calling `UpdateSelectAllStatus` so the select-all control matches the adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.IO;
using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using File = Put.Io.Client.Android.Code.Classes.Entities.File;
using Timer = System.Timers.Timer;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        /// <summary>
        /// Picks a download path from what is selected: exactly one non-folder asks for a direct
        /// download link, exactly one folder asks for a zip, and every other combination opens a
        /// dialog offering individual downloads or a single archive.
        /// </summary>
        private void FabDownloadSelectedFile_OnClick(object sender, EventArgs eventArgs)
        {
            var allFiles = _fileItemAdapter.SelectedFiles;

            // Splitting by `Directory` type matters because folders can only be fetched as
            // archives, while plain files can get direct links.
            var folders = allFiles.Where(i => i is Directory).ToArray();
            var allNonFolders = allFiles.Where(i => !(i is Directory)).ToArray();

            //Since all of them are files, show the original dialog..
            if (allNonFolders.Length == 1 && folders.Length == 0)
            {
                ShowLoadingDialog("Creating Download Link", "Asking, Put.io for a private download link...");

                allNonFolders.First().GetDownloadLink(_requestIdDownloadLink);
            }
            else if (allNonFolders.Length == 0 && folders.Length == 1)
            {
                ShowLoadingDialog("Creating Download Links", "Asking, Put.io for private download links...");

                Zip.CreateZip(_requestIdZip, true, folders.First());
            }
            else
            {
                // Totals the selected sizes in bytes, counting a missing `FileSize` as 0, so 1000
                // bytes plus an unknown size is reported as 1000 bytes.
                var humanReadableSize = allFiles.Sum(i => i.FileSize ?? 0).ToHumanReadableSize(true);

                // The archive note appears only when folders and files are mixed, for example one
                // folder plus two files.
                _multiOptionDialog.SetMessage("How would you like to download (~" + humanReadableSize + ") ? " + (folders.Length >= 1 && allNonFolders.Length >= 1 ? "(each selected folders will be downloaded as archive regardless)" : ""));
                _multiOptionDialog.SetOptions(new[] {
						"As individual downloads",
						"As a single archive"
					});
                // Option index 1 is "As a single archive", so it is preselected.
                _multiOptionDialog.SetSelectedOption(1);

                // Checking for a fragment with this tag stops a second copy of the dialog from
                // opening on a quick double tap.
                if (Activity.SupportFragmentManager.FindFragmentByTag("SelectMultipleFileDownloadMode") == null)
                    _multiOptionDialog.Show(Activity.SupportFragmentManager, "SelectMultipleFileDownloadMode");
            }
        }

        private void FabExtractSelectedFile_OnClick(object sender, EventArgs eventArgs)
        {
            // Only the first archive in the selection is extracted; other selected items are
            // ignored.
            var selectedFile = _fileItemAdapter.SelectedFiles.FirstOrDefault(i => i is Archive) as Archive;

            ShowLoadingDialog("Extracting File", "Asking Put.io to extract the file...");

            // The null-conditional call sends no request when no archive is selected.
            selectedFile?.Extract(_requestIdExtractionRequest);

            // The selection is cleared right away, without waiting for the extraction response.
            _fileItemAdapter.DeselectAllFiles();
            UpdateSelectAllStatus();
        }

        private void FabEmptyTrash_OnClick(object sender, EventArgs eventArgs)
        {
            // Reads the trash adapter from the list itself, so this works only while the trash
            // view's adapter is attached.
            var trashFileItemAdapter = (TrashFileItemAdapter)_lstFileList.GetAdapter();

            //Check if there are files available...
            if (!trashFileItemAdapter.GetFiles().Any())
            {
                // Stops before asking for confirmation when the trash has nothing to remove.
                ShowInformation("There aren't any trash files to empty.", "DefaultInformationDialog");
                return;
            }

            _confirmDialog.SetMessage("Are you sure you want to remove these files?");
            _confirmDialog.SetButton1Text("CANCEL");
            _confirmDialog.SetButton2Text("OKAY");
            // The "ConfirmClearTrash" tag keeps this confirmation apart from
            // "ConfirmRemoveSelectedTrash", since both share the same dialog and message.
            _confirmDialog.Show(Activity.SupportFragmentManager, "ConfirmClearTrash");
        }

        private void FabDeleteTrash_OnClick(object sender, EventArgs eventArgs)
        {
            //Show a confirm dialog first...
            _confirmDialog.SetMessage("Are you sure you want to remove these files?");
            _confirmDialog.SetButton1Text("CANCEL");
            _confirmDialog.SetButton2Text("OKAY");
            // Only the confirmation is shown here; the removal starts from that dialog's result,
            // which this tag identifies.
            _confirmDialog.Show(Activity.SupportFragmentManager, "ConfirmRemoveSelectedTrash");
        }

        private void FabRestoreTrash_OnClick(object sender, EventArgs eventArgs)
        {
            ShowLoadingDialog("Restoring Files", "Please wait while we restore the files selected...");

            var trashFileItemAdapter = (TrashFileItemAdapter)_lstFileList.GetAdapter();

            // The selected files are copied into a list before the selection is cleared just after
            // this call.
            Trash.RestoreTrash(_requestIdTrashList, trashFileItemAdapter.SelectedFiles.ToList());

            _trashFileItemAdapter.DeselectAllFiles();
            UpdateSelectAllStatus();
        }

        /// <summary>
        /// Takes the chosen torrent source, which can be a content URI, a local file, or a magnet
        /// or web link, and sends it to `selectedDirectory` either as a transfer link or as an
        /// uploaded file.
        /// </summary>
        private void TorrentUploadMethodsDialog_OnOptionSelected(object sender, TorrentUploadMethodsDialog.DialogResult result, global::Android.Net.Uri urlData, Directory selectedDirectory, object context)
        {
            // The dialog is dismissed first so it closes on both cancel and confirm.
            _torrentUploadMethodsDialog.Dismiss();
            if (result == TorrentUploadMethodsDialog.DialogResult.Cancel) return;

            try
            {
                ShowLoadingDialog("Adding Torrent", "Please wait while we add this torrent for you...");

                //Copy the content into a temporary file...
                if (urlData.Scheme == global::Android.Content.ContentResolver.SchemeContent)
                {
                    // A content URI cannot be opened as a plain path, so its bytes are copied into
                    // a cache file named from the current tick count with a `.torrent` suffix.
                    var tempFile = Java.IO.File.CreateTempFile(DateTime.Now.Ticks.ToString(), ".torrent", Context.CacheDir);

                    var source = Activity.ContentResolver.OpenInputStream(urlData);
                    var dest = new FileOutputStream(tempFile);
                    var buffer = new Byte[32768];
                    int read;

                    // Copies in 32 KB chunks until `Read` returns zero or less.
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        dest.Write(buffer, 0, read);
                    }

                    dest.Close();
                    source.Close();

                    // Replacing the URI with a file URI sends the copied torrent through the local
                    // upload branch below.
                    urlData = global::Android.Net.Uri.FromFile(tempFile);
                }

                // Magnet and web links go to the server as text to add a transfer; every other
                // scheme, including the rewritten file URI, is treated as a local path and
                // uploaded.
                if (urlData.Scheme == "magnet" || urlData.Scheme == "http" || urlData.Scheme == "https")
                {
                    Entities.Transfer.Add(_requestIdTorrentUpload, urlData.ToString(), selectedDirectory);
                }
                else
                {
                    selectedDirectory.UploadFile(_requestIdTorrentUpload, new Java.IO.File(urlData.Path));
                }
            }   
            catch (Exception)
            {
                // Any failure while copying or starting the request closes the loading dialog,
                // which would otherwise stay open, and shows a toast.
                HideLoadingDialog();
                Utilities.Utilities.ShowToast(Context, "Oops... Something happened and were not able to add the transfer. You retry in a moment.", ToastLength.Long);
            }
        }

        private void ShareFileDialog_OnOptionSelected(object sender, ShareFileDialog.DialogResult result, string name, string message, string receiverEmailAddress)
        {
            _shareFileDialog.Dismiss();
            if (result != ShareFileDialog.DialogResult.Ok) return;

            // Only the first selected file is shared, and nothing happens when there is no
            // selection.
            var file = _fileItemAdapter.SelectedFiles?.FirstOrDefault();
            if (file == null) return;

            // The selection is cleared before the type check, so a non-video selection is dropped
            // as well.
            _fileItemAdapter.DeselectAllFiles();
            UpdateSelectAllStatus();

            // Only `Video` items are sent to the server; other types get an information dialog.
            if (file is Video)
            {
                ShowLoadingDialog("Sharing File", "Please wait while we ask Put.io to share the file you selected...");

                file.Share(_requestIdFiles, name, message, receiverEmailAddress);
            }
            else
                ShowInformation("Currently, only video file sharing supported.", "DefaultInformationDialog");
        }

        private void SelectFriendsDialog_OnOptionSelected(SelectFriendsDialog sender, List<Friend> selectedFriends, SelectFriendsDialog.DialogResult result)
        {
            _selectFriendsDialog.Dismiss();
            if (result != SelectFriendsDialog.DialogResult.Ok) return;

            // Unlike the single-file share above, every selected item is shared with every chosen
            // friend in one request.
            var file = _fileItemAdapter.SelectedFiles;
            if (file == null || !file.Any()) return;

            _fileItemAdapter.DeselectAllFiles();
            UpdateSelectAllStatus();

            ShowLoadingDialog("Sharing File", "Please wait while we ask Put.io to share the file you selected...");

            Entities.File.Share(_requestIdFiles, file, selectedFriends.ToArray());
        }

        /// <summary>
        /// Polls the server for pending zips and extractions on each `_timer` tick.
        /// </summary>
        private void Timer_OnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Logger.Instance.Log("Timer triggered. Getting the archive and extraction request details.");

            // Only zips that are not downloaded yet and flagged to download are queried; each
            // query uses the same `_requestIdZip` holder as zip creation.
            var allZips = ZipCache.GetInstance().GetAllZips().Where(i => !i.Downloaded && i.ShouldDownload);

            foreach (var zip in allZips)
                zip.GetZipDetails(_requestIdZip);

            Archive.GetAllExtractions(_requestIdAllExtractions);

            // Stopping and starting `_timer` restarts its interval, so the next tick comes a full
            // interval after this handler runs.
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Returns true when the back press was used here, either to clear a selection or to go up
        /// one folder, and false to let the caller handle it.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            if (_currentViewType == PutIoViewType.File)
            {
                // An active selection takes priority over navigation, so the first back press only
                // clears the selection.
                if (_fileItemAdapter.IsAnyFileSelected)
                {
                    _fileItemAdapter.DeselectAllFiles();
                    UpdateSelectAllStatus();
                    return true;
                }
                // Going up stops at the root directory, compared by `Id`.
                if (_currentDirectory != null && (_currentDirectory.Id != _rootDirectory.Id))
                {
                    // Prefers the cached parent; when it is not in `FileCache`, a new `Directory`
                    // is built from `ParentId`, or from `long.MaxValue` when `ParentId` is null.
                    var parentFile = FileCache.GetInstance().Find(_currentDirectory.ParentId ?? 0L) as Directory;
                    if (parentFile == null)
                        parentFile = new Directory(_currentDirectory.ParentId ?? long.MaxValue);

                    //Go a level upwards in the navigation...
                    parentFile.GetFileList(_requestIdDirListRetrieval);
                    // The refresh timer is reset so the periodic reload does not fire right after
                    // this navigation.
                    _mainActivity.ResetFragmentUpdateTimer();
                    return true;
                }
            }
            else if (_currentViewType == PutIoViewType.Transfers)
            {
                if (_transferItemAdapter.IsAnyTransferSelected)
                {
                    _transferItemAdapter.DeselectAllTransfers();
                    UpdateSelectAllStatus();
                    return true;
                }
            }
            else if (_currentViewType == PutIoViewType.Uploads)
            {
                if (_uploadItemAdapter.IsAnyUploadSelected)
                {
                    _uploadItemAdapter.DeselectAllUploads();
                    UpdateSelectAllStatus();
                    return true;
                }
            }
            else if (_currentViewType == PutIoViewType.Downloads)
            {
                if (_downloadItemAdapter.IsAnyItemSelected)
                {
                    _downloadItemAdapter.DeselectAllItems();
                    UpdateSelectAllStatus();
                    return true;
                }
            }
            else if (_currentViewType == PutIoViewType.Trash)
            {
                if (_trashFileItemAdapter.IsAnyFileSelected)
                {
                    _trashFileItemAdapter.DeselectAllFiles();
                    UpdateSelectAllStatus();
                    return true;
                }
            }

            return false;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Search results are kept in the bundle only when a search is active.
            _currentSearchResult?.PutIntoBundle(outState, "SearchResults.Files");

            // Sort choices go to preferences rather than the bundle, so they outlive this saved
            // state.
            _currentFileSortOption?.SaveInPreferences("SelectedSortOption.FileSort");
            _currentTransferSortOption?.SaveInPreferences("SelectedSortOption.TransferSort");
            _currentUploadSortOption?.SaveInPreferences("SelectedSortOption.UploadSort");
            _currentTrashSortOption?.SaveInPreferences("SelectedSortOption.TrashSort");

            // The current folder is saved by id, with `long.MaxValue` stored when the id is null,
            // and the view type is saved as its integer value.
            outState.PutLong("ItemsViewFragment.CurrentDirectory", _currentDirectory.Id ?? long.MaxValue);
            outState.PutInt("ItemsViewFragment.CurrentViewType", (int)_currentViewType);

            // Each folder's saved list scroll state is stored under a key with the folder id
            // appended, for example `MainActivity.FileListStatePrefix.42`.
            foreach (var item in _perFolderRecyclerViewState)
                outState.PutParcelable($"MainActivity.FileListStatePrefix.{item.Key}", item.Value);

            //Serialize the account settings...
            var accountDetails = Account.AccountDetails?.Serialize();
            // Each part of the account details is serialized on its own; any part that is absent
            // is stored as a null string.
            var storageDetails = Account.AccountDetails?.StorageDetails?.Serialize();
            var settingDetails = Account.AccountDetails?.AccountSettingDetails?.Serialize();

            outState.PutString("ItemsViewFragment.AccountDetails", accountDetails);
            outState.PutString("ItemsViewFragment.AccountDetails.Storage", storageDetails);
            outState.PutString("ItemsViewFragment.AccountDetails.Settings", settingDetails);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Storage-permission results belong to the upload file picker; any other request code
            // goes to `DownloadHelper`.
            if (requestCode == Constants.CODE_GrantStoragePermissionsRequestCode)
            {
                // `Array.IndexOf` returns -1 when write-storage was not among the requested
                // permissions, and the grant result is read at that same index.
                var writeExternalStoragePosition = Array.IndexOf(permissions, global::Android.Manifest.Permission.WriteExternalStorage);
                if (writeExternalStoragePosition != -1)
                {
                    if (grantResults[writeExternalStoragePosition] == global::Android.Content.PM.Permission.Granted)
                    {
                        // The local file browser opens only after write access is granted; denial
                        // does nothing here.
                        _localFileBrowser.SetTitle("Select a File");
                        _localFileBrowser.Show(Activity.SupportFragmentManager, "UploadFile");
                    }
                }
            }
            else
            {
                DownloadHelper.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        /// <summary>
        /// Runs a file search in the File view only, through `SearchHelper` for real text or
        /// locally for blank text.
        /// </summary>
        private void SearchFiles(string filter)
        {
            if (_currentViewType != PutIoViewType.File) return;

            _mainActivity.SetSearchLoadingStatus(true);
            // A null, empty or whitespace filter such as "  " trims to "" and skips the server.
            if (string.IsNullOrWhiteSpace(filter?.Trim() ?? ""))
            {
                // A fresh request id is registered on `_requestIdSearchResults` and passed to the
                // results handler, so the empty result is taken as the latest search and any reply
                // still pending for an older id does not match it.
                var requestCode = Utilities.Utilities.GetNextRequestId();
                _requestIdSearchResults.SetRequestId(requestCode);
                // The empty result is built with `CurrentFilter`, not with the `filter` argument.
                SearchHelper_OnSearchResultsReceived(requestCode, new SearchResults(CurrentFilter, new List<File>()));
            }
            else
                SearchHelper.GetSearchResults(filter, _requestIdSearchResults);
        }

        public override void OnSearchFilterChanged(string filterText)
        {
            base.OnSearchFilterChanged(filterText);

            // Filter changes are ignored outside search mode.
            if (!IsInSearchMode) return;

            // Files are searched on the server, while the other views filter the items their
            // adapters already hold.
            if (_currentViewType == PutIoViewType.File)
            {
                SearchFiles(filterText);
            }
            else if (_currentViewType == PutIoViewType.Transfers)
            {
                _transferItemAdapter?.Filter(filterText, true);
            }
            else if (_currentViewType == PutIoViewType.Uploads)
            {
                _uploadItemAdapter?.Filter(filterText);
            }
            else if (_currentViewType == PutIoViewType.Downloads)
            {
                _downloadItemAdapter?.Filter(filterText, true);
            }
            else if (_currentViewType == PutIoViewType.Trash)
            {
                _trashFileItemAdapter?.Filter(filterText, true);
            }

            // The empty-list indicator is refreshed after filtering in every view.
            UpdateEmptyStatus();
        }

        public override void OnSearchModeChanged(bool isInSearchMode)
        {
            base.OnSearchModeChanged(isInSearchMode);

            if (_currentViewType == PutIoViewType.File)
            {
                // Leaving search in the File view reloads the current folder's listing in place of
                // the results.
                if (!isInSearchMode)
                {
                    PrepareForFileRetrieval(true);
                    _currentDirectory?.GetFileList(_requestIdDirListRetrieval);
                }
                else
                {
                    // When a filter is already set, an empty search is run first, then the real
                    // search for `CurrentFilter`.
                    if (!string.IsNullOrWhiteSpace(CurrentFilter?.Trim() ?? ""))
                        SearchFiles("");

                    SearchFiles(CurrentFilter);
                }
            }
        }

        public override void OnOptionDrawerShown()
        {
            base.OnOptionDrawerShown();
            // The main floating button is turned off while the drawer is open and back on when it
            // closes.
            UpdateMainFloatingButtonActionState(false);
        }

        public override void OnOptionDrawerDismissed()
        {
            base.OnOptionDrawerDismissed();
            UpdateMainFloatingButtonActionState(true);
        }

        /// <summary>
        /// Refreshes whatever the current view shows; Uploads and Downloads fall to the last
        /// branch, which only polls transfer details using the completion retriever's request id.
        /// </summary>
        public override void OnTimerElapsed()
        {
            base.OnTimerElapsed();

            if (_currentViewType == PutIoViewType.File)
            {
                // Assumes `_currentDirectory` is set whenever the File view is active.
                _currentDirectory.GetFileList(_requestIdDirListRetrieval, true);
            }
            else if (_currentViewType == PutIoViewType.Transfers)
            {
                Entities.Transfer.GetAllDetails(_requestIdTransfers, true);
            }
            else if (_currentViewType == PutIoViewType.Trash)
            {
                Trash.GetFileList(_requestIdTrashList, true);
            }
            else
            {
                Entities.Transfer.GetAllDetails(_requestIdTransferCompleteRetriever, true);
            }
        }

        public override void OnBackgroundTimerElapsed()
        {
            base.OnBackgroundTimerElapsed();
            // In the background, only transfer details are polled, whatever the current view.
            Entities.Transfer.GetAllDetails(_requestIdTransferCompleteRetriever, true);
        }

        /// <summary>
        /// Moving into and out of the fragment enables or disables the main floating button, if it
        /// exists.
        /// </summary>
        public override void OnMovedIntoFragment()
        {
            if (_fabMain != null)
                _fabMain.Enabled = true;
        }

        public override void OnMovedOutOfFragment()
        {
            if (_fabMain != null)
                _fabMain.Enabled = false;
        }

        public override bool OnDrawerItemSelected(ListView lstDrawer, int optionSelected)
        {
            // Shares has no case here, and like any unknown index it returns true. The handlers
            // return true only when the trash page is refused.
            switch (optionSelected)
            {
                case (int)PutIoViewType.File:
                    return LstDrawerOptions_OnFilesItemSelected(true);

                case (int)PutIoViewType.Transfers:
                    return LstDrawerOptions_OnTransfersItemSelected(true);

                case (int)PutIoViewType.Uploads:
                    return LstDrawerOptions_OnUploadsItemSelected(true);

                case (int)PutIoViewType.Downloads:
                    return LstDrawerOptions_OnDownloadsItemSelected(true);

                case (int)PutIoViewType.Trash:
                    return LstDrawerOptions_OnTrashItemSelected(true);
            }
            return true;
        }

        /// <summary>
        /// Switches to the Files view and reloads the current folder; with `check` true, nothing
        /// happens when Files is already shown, while false forces a reload.
        /// </summary>
        private bool LstDrawerOptions_OnFilesItemSelected(bool check = true)
        {
            if (_currentViewType != PutIoViewType.File || !check)
            {
                _layoutSwipeRefresh.Enabled = true;
                _spnSortBy.Visibility = ViewStates.Visible;
                // The back arrow is hidden at the root directory and shown in any subfolder.
                _imgBackButton.Visibility = _currentDirectory?.Id == _rootDirectory.Id ? ViewStates.Gone : ViewStates.Visible;

                SetSortOption(_currentFileSortOption);
                PrepareForFileRetrieval(false);

                // Assumes `_currentDirectory` is not null here.
                _currentDirectory.GetFileList(_requestIdDirListRetrieval);
                _mainActivity.ResetFragmentUpdateTimer();
            }

            // Returns false because switching to this view is never refused.
            return false;
        }

        private bool LstDrawerOptions_OnTransfersItemSelected(bool check = true)
        {
            if (_currentViewType != PutIoViewType.Transfers || !check)
            {
                _layoutSwipeRefresh.Enabled = true;
                _spnSortBy.Visibility = ViewStates.Visible;
                _imgBackButton.Visibility = ViewStates.Gone;

                // The transfer sort is applied before preparing the view and requesting all
                // transfer details.
                SetSortOption(_currentTransferSortOption);
                PrepareForTransferRetrieval();

                Entities.Transfer.GetAllDetails(_requestIdTransfers);
            }

            return false;
        }

        private bool LstDrawerOptions_OnUploadsItemSelected(bool check = true)
        {
            if (_currentViewType != PutIoViewType.Uploads || !check)
            {
                _spnSortBy.Visibility = ViewStates.Visible;
                _imgBackButton.Visibility = ViewStates.Gone;

                // The upload list comes from the local `UploadCache` with no server request, so
                // loading is hidden right away and pull-to-refresh is turned off.
                PrepareForUploads();
                SetSortOption(_currentUploadSortOption);

                ApplyUploadSort(UploadCache.GetInstance().GetAllUploads(), _currentUploadSortOption);
                HideLoading();
                UpdateEmptyStatus();
                UpdateSelectAllStatus();

                _layoutSwipeRefresh.Enabled = false;
            }

            return false;
        }

        private bool LstDrawerOptions_OnDownloadsItemSelected(bool check = true)
        {
            if (_currentViewType != PutIoViewType.Downloads || !check)
            {
                // The sort spinner is hidden in this view.
                _spnSortBy.Visibility = ViewStates.Gone;
                _imgBackButton.Visibility = ViewStates.Gone;

                // Download items are built from the values of the download manager's collection,
                // each wrapped in a `DownloadProgress`.
                PrepareForDownloads();

                _downloadItemAdapter.SetItems(xdm.DownloadManager.Instance.GetAllDownloads().Select(i => new DownloadProgress(i.Value)).ToList());

                SetSortOption(_currentUploadSortOption);
                HideLoading();
                UpdateEmptyStatus();
                UpdateSelectAllStatus();

                // Like Uploads, this list is local, so pull-to-refresh is turned off.
                _layoutSwipeRefresh.Enabled = false;
            }

            return false;
        }

        private bool LstDrawerOptions_OnTrashItemSelected(bool check = true)
        {
            // The trash page opens only when `TrashEnabled` is exactly true; a null account, null
            // settings or a false value all lead to the information dialog.
            if (Account.AccountDetails?.AccountSettingDetails?.TrashEnabled != true)
            {
                ShowInformation("Please enable the 'Move deleted files to trash' option (Put.io Website > Settings) to access this page.", "DefaultInformationDialog");
                // Returning true reports the switch as refused.
                return true;
            }

            if (_currentViewType != PutIoViewType.Trash || !check)
            {
                _layoutSwipeRefresh.Enabled = true;
                _spnSortBy.Visibility = ViewStates.Visible;
                _imgBackButton.Visibility = ViewStates.Gone;

                SetSortOption(_currentTrashSortOption);
                PrepareForTrashRetrieval();

                Trash.GetFileList(_requestIdTrashList);
                // Resetting the timer delays the next periodic reload of the trash list.
                _mainActivity.ResetFragmentUpdateTimer();
            }

            return false;
        }

        /// <summary>
        /// Opens what a transfer produced: a folder listing when the id points to a directory or to
        /// nothing in the cache, otherwise `OnSpecialFileSelected` is raised for the file.
        /// </summary>
        private void TransferItemAdapter_OnGoToFileClicked(object sender, int i)
        {
            var transfer = sender as TransferItemView;
            if (transfer == null) return;

            // Search mode is closed first so the listing is not replaced by search results.
            _mainActivity?.ToggleSearchState(false, true);
            PrepareForFileRetrieval(false);

            // A missing `FileId` becomes 0 through `GetValueOrDefault`.
            var file = FileCache.GetInstance().Find(transfer.TransferDetail.FileId.GetValueOrDefault());
            //Remove the item recorded to scroll location...
            if (file != null && _perFolderRecyclerViewState.ContainsKey(file.Id.GetValueOrDefault()))
                _perFolderRecyclerViewState.Remove(file.Id.GetValueOrDefault());

            if (file == null)
            {
                // When the item is not cached, its id is assumed to be a directory and its listing
                // is requested.
                var directory = new Directory(transfer.TransferDetail.FileId.GetValueOrDefault());
                directory.GetFileList(_requestIdDirListRetrieval);

                _mainActivity.ResetFragmentUpdateTimer();
            }
            else if (file is Directory)
            {
                var directory = file as Directory;
                directory.GetFileList(_requestIdDirListRetrieval);
            }
            else
            {
                OnSpecialFileSelected?.Invoke(sender, file);
            }
        }

        private void TransferItemAdapter_OnItemSelected(object sender, int i)
        {
            UpdateSelectAllStatus();
        }

        private void TransferItemAdapter_OnItemClick(object sender, int i)
        {
            // While a selection exists, a tap toggles that item like a long press and keeps select
            // mode on; with no selection, a tap opens the transfer's details.
            if (_transferItemAdapter.IsAnyTransferSelected)
            {
                TransferItemAdapter_OnItemLongPressed(sender, i);
                _transferItemAdapter.UpdateSelectMode(true);
            }
            else
            {
                var view = sender as TransferItemView;
                if (view != null)
                {
                    //Show details of the view...
                    _itemInformationDialog.SetMessage("Transfer Details");

                    _itemInformationDialog.SetObject(view.TransferDetail);
                    _itemInformationDialog.Show(Activity.SupportFragmentManager, "ShowItemDetails");
                }
            }
        }

        private void TransferItemAdapter_OnItemLongPressed(object sender, int i)
        {
            var view = sender as TransferItemView;
            if (view == null) return;

            // A long press toggles the item: a selected transfer is deselected, any other is
            // selected.
            if (view.TransferDetail.IsSelected)
                _transferItemAdapter.DeselectTransfer(i);
            else
                _transferItemAdapter.SelectTransfer(i);

            UpdateSelectAllStatus();
        }

        /// <summary>
        /// Keeps the select-all control in step with the file selection.
        /// </summary>
        private void FileItemAdapter_OnItemSelected(object sender, int e)
        {
            UpdateSelectAllStatus();
        }
    }
}
