/*
 * Event handlers react to results of remote file, directory, transfer and upload operations and
 * update this fragment's list, title, dialogs and toasts. Most handlers post their work with
 * Activity?.RunOnUiThread, so nothing runs once the fragment has no Activity. Request-id sets such
 * as _requestIdFiles, _requestIdTransfers and _requestIdTorrentUpload tie a response to a request
 * this fragment made, and several handlers drop responses whose id is not in their set. After a
 * change in the open folder, a handler calls PrepareForFileRetrieval(false), GetFileList with
 * _requestIdDirListRetrieval and ResetFragmentUpdateTimer, and the new listing comes back through
 * Directory_OnFileListReceived. The handlers share _currentViewType, _currentDirectory and
 * _perFolderRecyclerViewState, and they check the view type again inside the posted action because
 * it can change before that action runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Humanizer;
using Java.Net;
using Newtonsoft.Json;
using Org.Json;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Activities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using static Android.Support.V7.Widget.SearchView;
using File = Put.Io.Client.Android.Code.Classes.Entities.File;
using Directory = Put.Io.Client.Android.Code.Classes.Entities.Directory;
using Path = Android.Graphics.Path;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        #region Private Methods
		#region Event Listeners

        /// <summary>
        /// Receives every directory listing. Listings requested for completed transfers are handled
        /// first, off the UI thread. Any other listing is shown only if it is the newest listing
        /// request and the File view is still active outside search mode.
        /// </summary>
        private void Directory_OnFileListReceived(File sender, List<File> filesLoaded, RemoteActionStatus actionStatus, long requestId)
        {
            // Runs before the view-type check so that listings for completed transfers are still
            // processed while another view is showing. A failed listing of this kind is consumed
            // silently and is not passed on.
            if (_requestIdTorrentCompleteFileDetails.RemoveIfExists(requestId))
            {
                if (actionStatus == RemoteActionStatus.Success)
                {
                    OnCompletedTorrentFileListReceived(sender, filesLoaded);
                }
                return;
            }

            // This early check avoids posting work for a view that is not showing. The same check
            // is repeated inside the action because the user can switch views before it runs.
            if (_currentViewType != PutIoViewType.File)
                return;

            Activity?.RunOnUiThread(() =>
            {
                // Drops stale listings by accepting only the id that GetRequestId reports for the
                // directory-list request. For example, if the user opens folder A and then folder
                // B, a late reply for A is ignored.
                if (requestId != _requestIdDirListRetrieval.GetRequestId())
                    return;

                if (_currentViewType != PutIoViewType.File)
                    return;

                // While searching, the list belongs to the search filter, so a folder listing
                // would overwrite the search results.
                if (IsInSearchMode)
                    return;

                _mainActivity.ResetFragmentUpdateTimer();

                // On failure the loading state is cleared and the current list, title and
                // _currentDirectory are left as they were.
                if (actionStatus != RemoteActionStatus.Success)
                {
                    HideLoading();

					if (actionStatus == RemoteActionStatus.ResourceNotFound)
					{
                        Utilities.Utilities.ShowToast(Activity, "We couldn't find the file you wanted. Perhaps the file was deleted ?!", ToastLength.Long);
                        return;
                    }

                    Utilities.Utilities.ShowToast(Activity, "Something happened while we were trying to fetch data. Please try refreshing in a bit.", ToastLength.Long);
                    return;
                }

                // Chooses by the type of the opened item. A Folder replaces the list, a Video is
                // wrapped in a Video object and handed out, and any other type goes to
                // OnSpecialFileSelected unchanged.
                if (sender.TypeOfFile == FileType.Folder)
                {
                    // Saves the scroll state of the folder being left, keyed by its Id (0 when the
                    // Id is null), before the list is replaced, so that the state can be restored
                    // when the user returns to that folder.
                    if (_currentDirectory != null)
                        _perFolderRecyclerViewState[_currentDirectory.Id.GetValueOrDefault()] = _lstFileList.GetState();

                    // Opening a child of the current folder starts at the top. A saved state for
                    // that child, if there is one, is applied at the end of this branch.
                    if (_currentDirectory?.Id == sender.ParentId)
                        _lstFileList.ScrollToPosition(0);

                    _layoutLoadingVisualContainer.Visibility = ViewStates.Gone;
                    _lblViewTitle.Text = sender.Id == _rootDirectory.Id ? "Your Files" : sender.FileName;
					_imgBackButton.Visibility = sender.Id == _rootDirectory.Id ? ViewStates.Gone : ViewStates.Visible;

                    // The entry animation runs only when the folder changes. A refresh of the same
                    // folder keeps the list where it is.
                    if (sender.Id != _currentDirectory?.Id)
                    {
                        _lstFileList.Alpha = 0;
                        // The list starts transparent and offset by 50 on tablets or 100 on
                        // phones, and the title starts offset by 10. Both fade and slide back to
                        // zero translation over 350 ms.
                        _lstFileList.SetY(Utilities.Utilities.ShouldUseTabletLayout() ? 50 : 100);

                        _lblViewTitle.Alpha = 0;
                        _lblViewTitle.SetX(10);

                        ViewCompat.Animate(_lstFileList).Alpha(1).TranslationY(0).WithLayer().SetDuration(350).Start();
						ViewCompat.Animate(_lblViewTitle).Alpha(1).TranslationX(0).WithLayer().SetDuration(350).Start();

						// Non-root folders show the back button only while nothing is selected.
						// The else branch hides it for the root folder or while a selection
						// exists, which overrides the visibility set a few lines above.
						if (sender.Id != _rootDirectory.Id && !IsAnyItemSelected())
                        {
                            if (_imgBackButton.Visibility == ViewStates.Gone)
                            {
                                _imgBackButton.Alpha = 0;
                                _imgBackButton.SetX(10);

                                _imgBackButton.Visibility = ViewStates.Visible;
                                ViewCompat.Animate(_imgBackButton).Alpha(1).TranslationX(0).WithLayer().SetDuration(350).Start();
                            }
                        }
                        else
                        {
                            _imgBackButton.Visibility = ViewStates.Gone;
                        }
                    }

                    // Assigned only after the comparisons above, because those comparisons need
                    // the folder that was open before.
                    _currentDirectory = sender as Directory;

                    // With no chosen sort, the first entry of the sort spinner is used.
                    if (_currentFileSortOption == null)
                        _currentFileSortOption = _sortOptionsAdapter.GetSpinnerSortOption(0);

                    // Sorts and shows the loaded files, then syncs the spinner and the select-all
                    // state to the new content.
                    ApplyFileSort(filesLoaded, _currentFileSortOption);
                    SetSortOption(_currentFileSortOption);
                    UpdateSelectAllStatus();

                    HideLoading();

                    // Restores the saved scroll position only after the list has been filled, so
                    // that the position refers to the new items.
                    if (_perFolderRecyclerViewState.ContainsKey(_currentDirectory.Id.GetValueOrDefault()))
                        _lstFileList.SetState(_perFolderRecyclerViewState[_currentDirectory.Id.GetValueOrDefault()]);
                }
                else if (sender.TypeOfFile == FileType.Video)
                {
                    // Opening a video keeps the current folder's list, so only its scroll state is
                    // saved before the item is handed out.
                    if (_currentDirectory != null)
                        _perFolderRecyclerViewState[_currentDirectory.Id.GetValueOrDefault()] = _lstFileList.GetState();

                    UpdateSelectAllStatus();
                    HideLoading();

                    // Builds a Video from the sender's Id (0 if the Id is null) and copies the
                    // sender's data into it before raising OnSpecialFileSelected.
                    var video = new Video(sender.Id.GetValueOrDefault());
                    video.Update(sender);

	                OnSpecialFileSelected?.Invoke(this, video);
                }
	            else
	            {
		            if (_currentDirectory != null)
			            _perFolderRecyclerViewState[_currentDirectory.Id.GetValueOrDefault()] = _lstFileList.GetState();

		            UpdateSelectAllStatus();
		            HideLoading();
		            OnSpecialFileSelected?.Invoke(this, sender);
	            }
            });
        }

        /// <summary>
        /// Handles a folder-creation result. The loading dialog is hidden on every path.
        /// </summary>
        private void Directory_OnDirectoryCreated(Directory sender, Directory createdFolder, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_currentViewType != PutIoViewType.File)
                {
                    HideLoadingDialog();
                    return;
                }

                // In search mode the current filter is applied again so that a new folder matching
                // the filter appears in the results.
                if (IsInSearchMode)
                {
                    HideLoadingDialog();
                    OnSearchFilterChanged(CurrentFilter);
                    return;
                }

                // Reloads only when the folder was created inside the open folder and the call
                // succeeded. A folder created elsewhere needs no reload.
                if (sender.Id == _currentDirectory.Id && actionStatus == RemoteActionStatus.Success)
                {
                    PrepareForFileRetrieval(false);

                    _currentDirectory.GetFileList(_requestIdDirListRetrieval);
                    _mainActivity.ResetFragmentUpdateTimer();
                }

                HideLoadingDialog();

                // The failure toast is shown after the dialog is hidden, so the two do not
                // overlap.
                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "There was an issue and we were not able to create the directory you want.", ToastLength.Long);
                    return;
                }
            });
        }

        /// <summary>
        /// Reloads the open folder when files were moved into it. This handler does not look at
        /// actionStatus and does not hide the loading dialog.
        /// </summary>
        private void Directory_OnFilesMovedIn(Directory sender, List<File> filesMoved, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_currentViewType != PutIoViewType.File || IsInSearchMode)
                    return;

                if (_currentDirectory != null && _currentDirectory.Id == sender.Id)
                {
                    PrepareForFileRetrieval(false);

                    _currentDirectory.GetFileList(_requestIdDirListRetrieval);
                    _mainActivity.ResetFragmentUpdateTimer();
                }
            });
        }

        /// <summary>
        /// Handles files moved out of a folder. The dialog is hidden before any check, so it is
        /// closed even when the view has changed.
        /// </summary>
        private void Directory_OnFilesMovedOut(Directory sender, List<File> filesMoved, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                HideLoadingDialog();

                if (_currentViewType != PutIoViewType.File || IsInSearchMode)
                    return;

                // On failure the list is not reloaded and the toast is the only feedback.
                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "There was an issue and we were not able to move the files you selected.", ToastLength.Long);
                
                    return;
                }

                if (_currentDirectory != null && _currentDirectory.Id == sender.Id)
                {
                    PrepareForFileRetrieval(false);
                    
                    _currentDirectory.GetFileList(_requestIdDirListRetrieval);
                    _mainActivity.ResetFragmentUpdateTimer();
                }
            });
        }

        /// <summary>
        /// Handles a deletion result. The trash listing is requested first, whatever the view or
        /// status, because deleted items can appear there.
        /// </summary>
        private void Directory_OnFilesDeleted(Directory sender, List<File> filesDeleted, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                HideLoadingDialog();

                Trash.GetFileList(_requestIdTrashList, true);

                if (_currentViewType != PutIoViewType.File)
                    return;

                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "There was an issue and we were not able to delete the files you selected.", ToastLength.Long);

                    return;
                }

                // A successful deletion during a search applies the filter again instead of
                // reloading a folder.
                if (IsInSearchMode)
                {
                    OnSearchFilterChanged(CurrentFilter);
                    return;
                }

                if (_currentDirectory != null && _currentDirectory.Id == sender.Id)
                {
                    PrepareForFileRetrieval(false);

                    _currentDirectory.GetFileList(_requestIdDirListRetrieval);
                    _mainActivity.ResetFragmentUpdateTimer();
                }
            });
        }

        /// <summary>
        /// Accepts only upload results whose id is still in _requestIdTorrentUpload, and removes
        /// the id so the result is handled once. The check runs before any UI work is posted.
        /// </summary>
        private void Directory_OnTransferUploaded(Directory sender, Java.IO.File fileUploaded, Transfer trabsferOnRemote, DateTime startTime, Upload.UploadStatus uploadStatus, long requestId)
        {
            if (!_requestIdTorrentUpload.RemoveIfExists(requestId))
                return;

            Activity?.RunOnUiThread(() =>
            {
                if (uploadStatus == Upload.UploadStatus.Success)
                    Utilities.Utilities.ShowToast(Context, "The transfer was added successfully. You can visit the 'Transfer' view to check the progress of this transfer.", ToastLength.Long);
                else
                    Utilities.Utilities.ShowToast(Context, "We tried to add the transfer, but there was an issue.", ToastLength.Long);

                // The transfer list is requested again after the dialog is dismissed, so it
                // includes the new transfer.
                _loadingDialog.Dismiss();

                Transfer.GetAllDetails(_requestIdTransfers, true);
            });
        }

        /// <summary>
        /// Reloads the open folder after a successful upload into it while the File view is active.
        /// The loading dialog is hidden in every case.
        /// </summary>
        private void Directory_OnFileUploaded(Directory sender, Java.IO.File fileUploaded, File uploadedFileOnRemote, DateTime startedTime, Upload.UploadStatus uploadStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_currentViewType == PutIoViewType.File)
                {
                    if (sender.Id == _currentDirectory.Id && uploadStatus == Upload.UploadStatus.Success)
                    {
                        PrepareForFileRetrieval(false);

                        _currentDirectory.GetFileList(_requestIdDirListRetrieval);
                        _mainActivity.ResetFragmentUpdateTimer();
                    }
                }

                HideLoadingDialog();
            });
        }


        /// <summary>
        /// Uses two guards: the id must be a tracked transfer request, and it must not be older
        /// than the newest reply seen. For example, if reply 12 was already handled, a late reply
        /// 10 is dropped.
        /// </summary>
        private void Transfer_OnAllTransferDetailsReceivedEventHandler(Transfer[] transfers, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_requestIdTransfers.RemoveIfExists(requestId) || requestId < _lastReceivedRequestIdTransfers)
                return;

            // The newest id is recorded before the view check, so the order of replies is tracked
            // even while another view is showing.
            _lastReceivedRequestIdTransfers = requestId;

            if (_currentViewType != PutIoViewType.Transfers)
                return;

            Activity?.RunOnUiThread(() =>
            {
                // Checks again on the UI thread, because a newer reply can be recorded between
                // posting this action and running it.
                if (requestId < _lastReceivedRequestIdTransfers)
                    return;

                if (_currentViewType != PutIoViewType.Transfers)
                    return;

                _mainActivity.ResetFragmentUpdateTimer();

                // On failure the old transfer list stays on screen and only the loading state is
                // cleared.
                if (actionStatus != RemoteActionStatus.Success)
                {
                    HideLoading();

                    Utilities.Utilities.ShowToast(Activity, "Something happened while we were trying to fetch your transfer list. Please try refreshing in a bit.", ToastLength.Long);
                    return;
                }

                _layoutLoadingVisualContainer.Visibility = ViewStates.Gone;
				_lblViewTitle.Text = "Transfers";

                // Sorts and shows the transfers, then syncs the sort spinner and the select-all
                // state to them.
                ApplyTransferSort(transfers, _currentTransferSortOption);
                SetSortOption((_currentTransferSortOption));
                UpdateSelectAllStatus();

                HideLoading();
            });
        }

        /// <summary>
        /// Handles the result of adding a transfer. It needs both Activity and Context, and it acts
        /// only on ids from _requestIdTorrentUpload, which it removes.
        /// </summary>
        private void Transfer_OnTransferAddedEventHandler(Transfer transfer, Directory parentDirectory, RemoteActionStatus actionStatus, long requestId)
        {
            if (Activity == null || Context == null)
                return;

            if (!_requestIdTorrentUpload.RemoveIfExists(requestId))
                return;

            Activity.RunOnUiThread(() =>
            {
                // Success, BadRequest and any other status each get their own message. BadRequest
                // is the case where nothing downloadable was found.
                if (actionStatus == RemoteActionStatus.Success)
                    Utilities.Utilities.ShowToast(Context, "The transfer was added successfully. You can visit the application to check the progress of this transfer.", ToastLength.Long);
                else if (actionStatus == RemoteActionStatus.BadRequest)
                    Utilities.Utilities.ShowToast(Context, "We tried to add the torrent, but Put.io could not find anything to download there.", ToastLength.Long);
                else
                    Utilities.Utilities.ShowToast(Context, "We tried to add the transfer, but there was an issue.", ToastLength.Long);

                // Asks for the transfer list again so the added transfer can show, then closes the
                // dialog.
                Transfer.GetAllDetails(_requestIdTransfers);
                _loadingDialog.Dismiss();
            });
        }

        /// <summary>
        /// Hides the dialog only for a tracked request id. The list is reloaded only on success
        /// while the Transfers view is active.
        /// </summary>
        private void Transfer_OnTransfersRemovedEventHandler(Transfer[] transfers, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_requestIdTransfers.RemoveIfExists(requestId))
                    HideLoadingDialog();

                if (_currentViewType != PutIoViewType.Transfers)
                    return;

                if (actionStatus == RemoteActionStatus.Success)
                {
                    Transfer.GetAllDetails(_requestIdTransfers);
                    return;
                }

                Utilities.Utilities.ShowToast(Context, "There was an issue and we were not able to remove/cancel the transfers you selected.", ToastLength.Long);
            });
        }

        /// <summary>
        /// The view check comes first here, so outside the Transfers view the dialog stays open and
        /// the id stays in _requestIdTransfers.
        /// </summary>
        private void Transfer_OnAllTransfersCleared(RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_currentViewType != PutIoViewType.Transfers)
                    return;

                if (_requestIdTransfers.RemoveIfExists(requestId))
                    HideLoadingDialog();

                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "There was an issue and we were not able to remove some or all of the transfers you selected.", ToastLength.Long);
                    return;
                }

                // After a successful clear, the full transfer list is requested again.
                Transfer.GetAllDetails(_requestIdTransfers, true);
            });
        }

        /// <summary>
        /// Looks up the files of completed transfers, but only when the movies and TV category is
        /// on and media scanning is not fully manual.
        /// </summary>
        private void TransferCache_OnTransfersCompletedEventHandler(object sender, Transfer[] completedTransfers)
        {
            if (!ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory)
                return;

            if (ApplicationSettings.GetInstance().MediaScanFrequencyValue == (int)ApplicationSettings.MediaScanFrequency.CompletelyManual)
                return;

            // FileId is used as a directory id, and its listing comes back through the
            // completed-transfer request set. A transfer whose file is already cached is skipped,
            // and later transfers in the array are still
            // requested.
            foreach (var completedTransfer in completedTransfers)
            {
                var existingFile = FileCache.GetInstance().Find(completedTransfer.FileId.GetValueOrDefault());
                if (existingFile != null)
                    continue;

                var directory = new Directory(completedTransfer.FileId.GetValueOrDefault());
                directory.GetFileList(_requestIdTorrentCompleteFileDetails);
            }
        }

        /// <summary>
        /// Handles a download-link reply. The id is checked on the UI thread, and the dialog is
        /// hidden before the status is checked.
        /// </summary>
        private void File_OnFileDownloadLinkReceived(File sender, string downloadLink, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
	            if (!_requestIdDownloadLink.RemoveIfExists(requestId))
		            return;

	            HideLoadingDialog();

                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "There was an issue and we were not able to get the download link from Put.io", ToastLength.Long);
                    return;
                }

                // A successful reply with a blank link does nothing beyond hiding the dialog.
                if (!string.IsNullOrWhiteSpace(downloadLink))
                {
                    // Hands the link, file name and content type to DownloadHelper, which starts
                    // the download through this fragment and _informDialog.
                    DownloadHelper.TriggerDownloadIntent(this, _informDialog, downloadLink, sender.FileName, sender.ContentType, null, false);
                }
            });
        }

        /// <summary>
        /// Handles a rename result for tracked ids only.
        /// </summary>
        private void File_OnFileRenamed(File sender, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (!_requestIdFiles.RemoveIfExists(requestId))
                    return;

                HideLoadingDialog();

                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Activity, "There was an issue and we weren't able to rename the file. Retrying could potentially solve this issue.", ToastLength.Long);
                    return;
                }

                // If the renamed item is the open folder, the stored folder and the title are
                // updated. If it lies inside the open folder, the adapter filter is applied again
                // so that the new name shows.
                if (sender is Directory && sender.Id == _currentDirectory.Id)
                {
                    _currentDirectory = sender as Directory;
                    _lblViewTitle.Text = _currentDirectory.FileName;
                }
                else if (sender.ParentId == _currentDirectory.Id)
                {
                    _fileItemAdapter.ReapplyFilter();
                }
            });
        }

        /// <summary>
        /// Public sharing has three outcomes: success, reaching the share limit, and any other
        /// failure. Each gets its own toast.
        /// </summary>
        private void File_OnFileSharedPublicly(File sender, FileShareActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (!_requestIdFiles.RemoveIfExists(requestId))
                    return;

                HideLoadingDialog();

                if (actionStatus == FileShareActionStatus.Success)
                {
	                Utilities.Utilities.ShowToast(Activity, "The file was shared successfully !", ToastLength.Long);
                    return;
                }

                if (actionStatus == FileShareActionStatus.MaxSharingLimitReached)
                {
	                Utilities.Utilities.ShowToast(Activity, "We couldn't share the file because you have reached the maximum public share limit.", ToastLength.Long);
                    return;
                }

                Utilities.Utilities.ShowToast(Activity, "Due to an issue we couldn't share the file you selected.", ToastLength.Long);
            });
        }

        /// <summary>
        /// Handles a result for sharing with friends. Singular or plural wording is chosen by
        /// counting sender, so one file gives "file was" and two or more give "files were".
        /// </summary>
        private void File_OnFileShared(IEnumerable<File> sender, Friend[] friends, FileShareActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (!_requestIdFiles.RemoveIfExists(requestId))
                    return;

                HideLoadingDialog();

                if (actionStatus == FileShareActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Activity, "The " + (sender.Count() > 1 ? "files were" : "file was") + " shared successfully !", ToastLength.Long);
                    return;
                }

                Utilities.Utilities.ShowToast(Activity, "Due to an issue we couldn't share the file(s) you selected.", ToastLength.Long);
            });
        }

        /// <summary>
        /// A single-file deletion only refreshes the trash listing. The visible list is not changed
        /// here.
        /// </summary>
        private void File_OnFileDeleted(File sender, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                Trash.GetFileList(_requestIdTrashList, true);
            });
        }

        /// <summary>
        /// Refreshes the uploads list when an upload finishes while the Uploads view is active.
        /// </summary>
        private void UploadCache_OnFileUploaded(Directory sender, Java.IO.File fileUploaded, File uploadedFileOnRemote, Upload.UploadStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_currentViewType != PutIoViewType.Uploads)
                    return;

                SetSortOption((_currentUploadSortOption));
                ApplyUploadSort(UploadCache.GetInstance().GetAllUploads(), _currentUploadSortOption);

                UpdateEmptyStatus();

                // An upload that was queued for cancellation but finished with a status other than
                // Cancelled has already reached the server, so the user is asked whether to delete
                // the uploaded file.
                if ((actionStatus != Upload.UploadStatus.Cancelled) && UploadCache.GetInstance().IsQueuedForCancellation(requestId))
                {
					_confirmDialog.SetMessage("Unfortunately an upload you have requested for cancellation was already uploaded. However we can remove the uploaded file from Put.io. Would you like us to remove this file ?");

                    _confirmDialog.SetButton1Text("No");
                    _confirmDialog.SetButton2Text("Yes");

                    // The deletion is stored in _removeCancelledUpload and is not run here. It
                    // deletes the uploaded remote file from the target folder using
                    // _requestIdFiles.
                    _removeCancelledUpload = () => sender.DeleteFiles(_requestIdFiles, new[] { uploadedFileOnRemote });
                    _confirmDialog.Show(Activity.SupportFragmentManager, "RemoveCancelledFile");
                }
            });
        }

        /// <summary>
        /// Like the file case, but the transfer list is requested first, in every view, because an
        /// uploaded transfer changes that list.
        /// </summary>
        private void UploadCache_OnTransferUploaded(Directory sender, Java.IO.File fileUploaded, Transfer uploadedFileOnRemote, Upload.UploadStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                Transfer.GetAllDetails(_requestIdTransfers, true);

                if (_currentViewType != PutIoViewType.Uploads)
                    return;

                SetSortOption((_currentUploadSortOption));
                ApplyUploadSort(UploadCache.GetInstance().GetAllUploads(), _currentUploadSortOption);

                UpdateEmptyStatus();

                if ((actionStatus != Upload.UploadStatus.Cancelled) && UploadCache.GetInstance().IsQueuedForCancellation(requestId))
                {
					_confirmDialog.SetMessage("Unfortunately an upload you have requested for cancellation was already uploaded. However we can remove the uploaded transfer from Put.io. Would you like us to remove this file ?");

					_confirmDialog.SetButton1Text("No");
                    _confirmDialog.SetButton2Text("Yes");

                    // The stored action removes the created transfer through _requestIdTransfers
                    // instead of deleting a file.
                    _removeCancelledUpload = () => Transfer.Remove(_requestIdTransfers, new[] { uploadedFileOnRemote }, sender);
                    _confirmDialog.Show(Activity.SupportFragmentManager, "RemoveCancelledFile");
                }
            });
        }

        /// <summary>
        /// Redraws upload progress only in the Uploads view. It checks before posting and again
        /// inside the action, because the view can change in between.
        /// </summary>
        private void UploadCache_OnFileUploadStatusChanged(Directory sender, Java.IO.File fileBeenUploaded, long uploadedSize, long totalSize, long requestId)
        {
            if (_currentViewType != PutIoViewType.Uploads)
                return;

            Activity?.RunOnUiThread(() =>
            {
                if (_currentViewType != PutIoViewType.Uploads)
                    return;

                SetSortOption((_currentUploadSortOption));
                ApplyUploadSort(UploadCache.GetInstance().GetAllUploads(), _currentUploadSortOption);

                UpdateEmptyStatus();
            });
        }
		#endregion
		#endregion
    }
}
