/*
 * Handles the results of remote zip, trash, archive-extraction and search requests, plus the
 * fragment's own controls: swipe refresh, select-all, sort spinner, title, back button, floating
 * buttons and the input and browser dialogs. Each remote callback is moved onto the UI thread with
 * Activity?.RunOnUiThread, so nothing runs once the fragment has no Activity. Most callbacks first
 * check that their request id is still in one of the fragment's pending request-id sets, or that
 * the current view type still matches, and drop the response otherwise. After a successful trash
 * change, the trash list is fetched again through _requestIdTrashList, so the fresh list arrives
 * in Trash_OnTrashListReceived. UI handlers branch on _currentViewType to choose which item
 * adapter or sort routine to use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Fragment = Android.Support.V4.App.Fragment;
using Math = System.Math;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        #region ======Methods =========================

        #region Zip Events
        /// <summary>
        /// Only confirms that the archive request was accepted. The actual download starts later,
        /// in Zip_OnZipDetailsReceived, once the zip details carry a URL.
        /// </summary>
        private void Zip_OnZipCreated(Zip zip, File[] filesArchived, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                // RemoveIfExists consumes the id, so a repeated or unknown response for the same
                // id finds nothing and returns without touching the UI.
                if(_requestIdZip.RemoveIfExists(requestId) == false)
                    return;

                HideLoadingDialog();
                Utilities.Utilities.ShowToast(Activity, actionStatus == RemoteActionStatus.Success
                    ? "We asked Put.io to create an archive for you. Once the zip is created, we will start downloading."
                    : "Oops... something happened while we were trying to create an archive. You should retry in a bit.",
                    ToastLength.Long);
            });
        }

        private void Zip_OnZipDetailsReceived(Zip zip, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if(_requestIdZip.RemoveIfExists(requestId) == false)
                    return;

                // A download starts only when all three conditions hold: the request succeeded,
                // the URL is not blank, and the zip was not already downloaded. For example,
                // details that succeeded but have an empty Url do nothing.
                if (actionStatus == RemoteActionStatus.Success &&
                    string.IsNullOrWhiteSpace(zip.Url) == false && zip.Downloaded == false)
                {
                    // Downloaded is set and the zip is removed from ZipCache before the download
                    // intent fires. Later details delivered for the same Zip object then fail the
                    // Downloaded check instead of starting a second download. A null ZipId is
                    // removed as key 0.
                    zip.Downloaded = true;
                    ZipCache.GetInstance().Remove(zip.ZipId.GetValueOrDefault());
                    DownloadHelper.TriggerDownloadIntent(this, _informDialog, zip.Url, zip.ZipName, "application/zip", null, false);
                }
            });
        }
        #endregion

        #region Trash Events
        private void Trash_OnTrashListReceived(List<DeletedFile> trashList, RemoteActionStatus actionStatus,
            long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if(_requestIdTrashList.RemoveIfExists(requestId) == false)
                    return;
                // The id has already been consumed above, so a list that arrives after the user
                // has left the Trash view is discarded, not kept pending.
                if(_currentViewType != PutIoViewType.Trash)
                    return;

                // The update timer is reset before the status check, so a failed fetch also resets
                // it.
                _mainActivity.ResetFragmentUpdateTimer();
                if (actionStatus != RemoteActionStatus.Success)
                {
                    HideLoading();
                    Utilities.Utilities.ShowToast(Activity,
                        "Something happened while we were trying to fetch your trash files. Please try refreshing in a bit.", ToastLength.Long);
                    return;
                }

                _layoutLoadingVisualContainer.Visibility = ViewStates.Gone;
                _lblViewTitle.Text = "Trash";
                // The fresh list is sorted with the remembered trash option. The spinner is then
                // synced to that option, and the select-all checkbox is recomputed because the
                // list contents changed.
                ApplyTrashSort(trashList, _currentTrashSortOption);
                SetSortOption(_currentTrashSortOption);
                UpdateSelectAllStatus();
                HideLoading();
            });
        }

        private void Trash_OnTrashFilesRestored(List<DeletedFile> trashList,
            RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Unlike the list handler, this view check runs before the id is removed. If the
                // user has left the Trash view, the id stays in _requestIdTrashList.
                if(_currentViewType != PutIoViewType.Trash)
                    return;

                // The loading dialog is hidden only when this response matches a pending request.
                if(_requestIdTrashList.RemoveIfExists(requestId))
                    HideLoadingDialog();

                if (actionStatus == RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "Restore started! (It may take a long time if there are too many files).", ToastLength.Long);
                    // The trash is refetched with false, where swipe refresh passes true. Because
                    // the same id set is used, the new list is handled by
                    // Trash_OnTrashListReceived.
                    Entities.Trash.GetFileList(_requestIdTrashList, false);
                }
                else
                {
                    Utilities.Utilities.ShowToast(Context,
                        "There was an issue and we were not able to restore the files you selected.", ToastLength.Long);
                }
            });
        }

        private void Trash_OnTrashFilesRemoved(List<DeletedFile> trashList,
            RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if(_currentViewType != PutIoViewType.Trash)
                    return;

                if (_requestIdTrashList.RemoveIfExists(requestId))
                    HideLoadingDialog();

                // A successful delete refetches the trash list the same way a restore does. Only a
                // failure shows a toast.
                if (actionStatus == RemoteActionStatus.Success)
                    Entities.Trash.GetFileList(_requestIdTrashList, false);
                else
                {
                    Utilities.Utilities.ShowToast(Context,
                        "There was an issue and we were not able to delete the files you selected.", ToastLength.Long);
                }
            });
        }

        private void Trash_OnTrashListCleared(RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_currentViewType != PutIoViewType.Trash)
                    return;

                if (_requestIdTrashList.RemoveIfExists(requestId))
                    HideLoadingDialog();

                // After the trash is emptied, the list is fetched again so the view shows the
                // server's state.
                if (actionStatus == RemoteActionStatus.Success)
                    Entities.Trash.GetFileList(_requestIdTrashList, false);
                else
                {
                    Utilities.Utilities.ShowToast(Context,
                        "There was an issue and we were not able to empty the trash.", ToastLength.Long);
                }
            });
        }
        #endregion

        #region Archive Events
        /// <summary>
        /// No request-id or view-type check is made here. The loading dialog is hidden for any
        /// extract response, and the outcome is reported in an information dialog, not a toast.
        /// </summary>
        private void Archive_OnArchiveExtractRequestReceived(Archive sender, ArchiveRequest requestDetails,
            RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                HideLoadingDialog();
                if (actionStatus == RemoteActionStatus.Success)
                    ShowInformation(
                        "We asked Put.io to extract the file. We'll inform you once the file is extracted.",
                        "DefaultInformationDialog");
                else
                    ShowInformation(
                        "Due to some reason, Put.io rejected the request to extract the file you selected.",
                        "DefaultInformationDialog");
            });
        }

        private void Archive_OnExtractionDetailsReceived(List<Extraction> extractions, RemoteActionStatus actionStatus, long requestId)
        {
        }

        /// <summary>
        /// Shows one information dialog per completed extraction whose source file is found in
        /// FileCache. Extractions whose source file is not cached are skipped silently. No
        /// request-id filter applies.
        /// </summary>
        private void Archive_OnExtractionsCompleted(List<ArchiveRequest> extractions, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                foreach (ArchiveRequest extraction in extractions)
                {
                    File file = FileCache.GetInstance().Find(extraction.SourceFileReference.GetValueOrDefault());

                    if (file == null)
                        continue;

                    // The parent folder name is looked up in FileCache as well. If the parent is
                    // not cached, the ?. yields null and the interpolation inserts nothing. For a
                    // file "a.iso" this gives "Location:\a.iso".
                    ShowInformation(
                        $"The following file has been extracted!\r\n\r\nLocation:{FileCache.GetInstance().Find(file.ParentId.GetValueOrDefault())?.FileName}\\{file.FileName}",
                        "ExtractionCompletedQuickInformDialog");
                }
            });
        }

        #endregion

        #region SearchHelper Events
        private void SearchHelper_OnSearchResultsReceived(long requestId, SearchResults searchResults)
        {

            Activity?.RunOnUiThread(() =>
            {
                if(_currentViewType != PutIoViewType.File)
                    return;
                if(_requestIdSearchResults.RemoveIfExists(requestId) == false)
                    return;
                // Results for a query that no longer equals CurrentFilter are dropped. If the user
                // typed again after this search began, only the newer search updates the list. The
                // id is already consumed at this point.
                if(searchResults == null || searchResults.Query != CurrentFilter)
                    return;

                HideLoading();
                _mainActivity.SetSearchLoadingStatus(false);
                _layoutLoadingVisualContainer.Visibility = ViewStates.Gone;
                // The count decides the plural. 1 file gives "Search Results (1 Item)", while 0 or
                // 5 files give "(0 Items)" or "(5 Items)".
                _lblViewTitle.Text =
                    $"Search Results ({searchResults.Files.Count} Item{(searchResults.Files.Count != 1 ? "s" : "")})";
                _imgBackButton.Visibility = ViewStates.Gone;
                // The results are kept in _currentSearchResult, and the back button is hidden
                // while they are shown.
                _currentSearchResult = searchResults;

                // If no file sort has been chosen yet, the first spinner entry becomes the current
                // option, so ApplyFileSort and SetSortOption never get null here.
                if (_currentFileSortOption == null)
                    _currentFileSortOption = _sortOptionsAdapter.GetSpinnerSortOption(0);

                ApplyFileSort(searchResults.Files, _currentFileSortOption);
                SetSortOption(_currentFileSortOption);
                UpdateSelectAllStatus();
                UpdateEmptyStatus();
            });
        }
        #endregion

        #region UI Events
        private void LayoutSwipeRefresh_OnRefresh(object sender, EventArgs e)
        {
            // Every branch below starts its own reload. Uploads and Downloads start none, so for
            // those views the loading indicator shown here is hidden again straight away.
            ShowLoading();

            if (_currentViewType == PutIoViewType.File)
            {
                // In search mode, a refresh reruns the search for CurrentFilter instead of
                // reloading the directory. The update timer is reset only on the directory path.
                if (IsInSearchMode == false)
                {
                    _mainActivity.ResetFragmentUpdateTimer();
                    _currentDirectory.GetFileList(_requestIdDirListRetrieval, true);
                }
                else
                    SearchFiles(CurrentFilter);
            }
            else if (_currentViewType == PutIoViewType.Transfers)
                Entities.Transfer.GetAllDetails(_requestIdTransfers, true);
            else if(_currentViewType == PutIoViewType.Trash)
                Entities.Trash.GetFileList(_requestIdTrashList, true);
            else
                HideLoading();
        }

        /// <summary>
        /// A sender that is not a CheckBox is ignored. The checkbox's new state is applied to the
        /// adapter of the current view.
        /// </summary>
        private void ChkSelectAll_OnClick(object sender, EventArgs e)
        {
            if (!(sender is CheckBox chkSelectAll))
                return;

            if (_currentViewType == PutIoViewType.File)
            {
                if (chkSelectAll.Checked)
                    _fileItemAdapter.SelectAllFiles();
                else
                    _fileItemAdapter.DeselectAllFiles();
            }
            else if (_currentViewType == PutIoViewType.Transfers)
            {
                if (chkSelectAll.Checked)
                    _transferItemAdapter.SelectAllTransfers();
                else
                    _transferItemAdapter.DeselectAllTransfers();
            }
            else if (_currentViewType == PutIoViewType.Uploads)
            {
                if (chkSelectAll.Checked)
                    _uploadItemAdapter.SelectAllUploads();
                else
                    _uploadItemAdapter.DeselectAllUploads();
            }
            else if (_currentViewType == PutIoViewType.Downloads)
            {
                if (chkSelectAll.Checked)
                    _downloadItemAdapter.SelectAllItems();
                else
                    _downloadItemAdapter.DeselectAllItems();
            }
            else if (_currentViewType == PutIoViewType.Trash)
            {
                if (chkSelectAll.Checked)
                    _trashFileItemAdapter.SelectAllFiles();
                else
                    _trashFileItemAdapter.DeselectAllFiles();
            }

            // Runs after every branch, so the checkbox state is recomputed from the adapters even
            // when no branch matched.
            UpdateSelectAllStatus();
        }

        private void SpnSortBy_OnOptionSelected(object sender, int position)
        {
            // If the spinner has no IconSpinnerAdapter, sortOption is null and that null is passed
            // on to the sort routine.
            IconSpinnerAdapter adapter = _spnSortBy.Adapter as IconSpinnerAdapter;

            SpinnerSortOptionItem sortOption = adapter?.GetSpinnerSortOption(position);

            // Each view re-sorts the items its adapter already holds, with no fetch. The Downloads
            // view has no branch, so picking a sort there does nothing.
            if (_currentViewType == PutIoViewType.File)
            {
                ApplyFileSort(_fileItemAdapter.GetFiles(), sortOption);
            }
            else if (_currentViewType == PutIoViewType.Transfers)
                ApplyTransferSort(_transferItemAdapter.GetTransfers(), sortOption);
            else if (_currentViewType == PutIoViewType.Uploads)
                ApplyUploadSort(_uploadItemAdapter.GetUploads(), sortOption);
            else if (_currentViewType == PutIoViewType.Trash)
                ApplyTrashSort(_trashFileItemAdapter.GetFiles(), sortOption);
        }

        private void FabMain_OnClick(object sender, EventArgs eventArgs)
        {
            // Updates the drawer first, then toggles the main button's action state.
            ShowAndUpdateDrawer();
            ToggleMainFloatingButtonActionState();
        }

        private void LblViewTitle_OnLongClick(object sender, View.LongClickEventArgs longClickEventArgs)
        {
            // Acts only in the File view and only below the root directory. The full folder name
            // is shown in a toast, then the rename dialog opens with that name filled in.
            if (_currentViewType == PutIoViewType.File)
            {
                if (_rootDirectory.Id != _currentDirectory.Id)
                {
                    Utilities.Utilities.ShowToast(Context, _currentDirectory.FileName, ToastLength.Long);
                    _fileNameInputDialog.SetInputText(_currentDirectory.FileName, InputDialog.SelectionHighlightType.Normal);
                    _fileNameInputDialog.SetMessage("Enter the folder name");
                    // This tag and FileNameType.ExistingDirectory are what
                    // FileNameInputDialog_OnOptionSelected checks before renaming
                    // _currentDirectory.
                    _fileNameInputDialog.Show(Activity.SupportFragmentManager, "FolderTitleRenameNameInput", FileNameType.ExistingDirectory);
                }
            }
        }

        /// <summary>
        /// Does nothing at the root or when no directory is loaded. Otherwise it requests the
        /// parent's listing, and the result arrives through _requestIdDirListRetrieval.
        /// </summary>
        private void ImgBackButton_OnClick(object sender, EventArgs e)
        {
            if (_currentDirectory != null)
            {
                if (_currentDirectory.Id != _rootDirectory.Id)
                {
                    FileCache fileCache = FileCache.GetInstance();
                    long parentId = _currentDirectory.ParentId ?? 0;
                    // The parent is taken from FileCache when a Directory is cached under
                    // ParentId, with a null ParentId looked up as 0. If none is cached, a new
                    // Directory is built from ParentId, using long.MaxValue when ParentId is null.
                    Entities.Directory parentDirectory =
                        fileCache.Find(parentId) as Entities.Directory ??
                        new Entities.Directory(_currentDirectory.ParentId ?? long.MaxValue);
                    parentDirectory.GetFileList(_requestIdDirListRetrieval, false);
                    _mainActivity.ResetFragmentUpdateTimer();
                }
            }
        }

        private void FabCreateDirectory_OnClick(object sender, EventArgs eventArgs)
        {
            if (_currentDirectory != null)
            {
                _fileNameInputDialog.SetMessage("Enter the folder name");
                // This tag and FileNameType.NewDirectory route the entered name to CreateDirectory
                // on the current directory.
                _fileNameInputDialog.Show(Activity.SupportFragmentManager, "FolderNameForNewFolder", FileNameType.NewDirectory);
            }
        }

        private void FileNameInputDialog_OnOptionSelected(object sender, InputDialog.DialogResult result, string inputText, object context)
        {
            InputDialog dialog = (InputDialog)sender;
            dialog.Dismiss();

            // Cancel, or text that trims to nothing, ends here after the dialog has been
            // dismissed. For example, "   " trims to length 0.
            if (result != InputDialog.DialogResult.Ok || inputText?.Trim().Length == 0)
                return;

            // The dialog's Tag, set when Show was called, picks the action. The FileNameType
            // context is then checked as a second guard.
            if (dialog.Tag == "FolderTitleRenameNameInput")
            {
                FileNameType contextType = (FileNameType) context;
                if (contextType == FileNameType.ExistingDirectory)
                {
                    ShowLoadingDialog("Renaming File",
                        $"Please wait while we rename the {(_currentDirectory.TypeOfFile == FileType.Folder ? "folder." : "file.")}");
                    _currentDirectory.Rename(_requestIdFiles, inputText);
                }
            }
            else if (dialog.Tag == "FolderNameForNewFolder")
            {
                FileNameType contextType = (FileNameType) context;
                if (contextType == FileNameType.NewDirectory)
                {
                    ShowLoadingDialog("Creating Directory", "Please wait while we create the directory for you.");
                    _currentDirectory.CreateDirectory(_requestIdFiles, inputText);
                }
            }
            else if (dialog.Tag == "FolderRenameNameInput")
            {
                // This requires at least one selected file and renames only the first. The file is
                // captured before the selection is cleared, because the rename request is sent
                // after DeselectAllFiles.
                Entities.File selectedFile = _fileItemAdapter.SelectedFiles.First();
                _fileItemAdapter.DeselectAllFiles();
                UpdateSelectAllStatus();
                ShowLoadingDialog("Renaming File",
                    $"Please wait while we rename the {(selectedFile.TypeOfFile == FileType.Folder ? "folder." : "file.")}");
                selectedFile.Rename(_requestIdFiles, inputText);
            }

        }

        private void RemoteFolderBrowser_OnOptionSelected(object sender, RemoteFolderBrowserDialog.DialogResult result, Entities.Directory selectedDirectory, object context)
        {
            _remoteFolderBrowser.Dismiss();

            // Every result other than Cancel moves the files into selectedDirectory.
            if (result == RemoteFolderBrowserDialog.DialogResult.Cancel)
                return;
            // The selected files are copied with ToArray before DeselectAllFiles runs below.
            // Reversing these steps would send an empty selection.
            selectedDirectory.MoveInFiles(_requestIdFiles, ((FileItemAdapter)_lstFileList.GetAdapter()).SelectedFiles.ToArray());

            ShowLoadingDialog("Moving Files", "Please wait while we move the files selected...");
            _fileItemAdapter.DeselectAllFiles();
            UpdateSelectAllStatus();
        }

        private void LocalFileBrowser_OnOptionSelected(object sender, LocalFileBrowserDialog.DialogResult result, Java.IO.File selectedFile, object context)
        {
            _localFileBrowser.Dismiss();
            if (result == LocalFileBrowserDialog.DialogResult.Ok && selectedFile != null)
            {
                // The default target is the cached directory at the configured UploadLocation. It
                // falls back to the root when that id is not cached or is not a Directory.
                Entities.Directory uploadDirectory = FileCache.GetInstance().Find(ApplicationSettings.GetInstance().UploadLocation) as Entities.Directory ?? _rootDirectory;

                // While browsing folders outside search mode, the file goes to the open folder
                // instead, or to the root if none is loaded.
                if (_currentViewType == PutIoViewType.File && IsInSearchMode == false)
                    uploadDirectory = _currentDirectory ?? _rootDirectory;

                uploadDirectory.UploadFile(_requestIdFiles, selectedFile);

                // The toast pointing to the upload queue is not shown when the Uploads view is
                // current.
                if (_currentViewType != PutIoViewType.Uploads)
                    Utilities.Utilities.ShowToast(Context, "We added the file to the upload queue. You can check the status of this upload, from the upload queue.",
                        ToastLength.Long);
            }
        }
        #endregion
        #endregion
    }
}
