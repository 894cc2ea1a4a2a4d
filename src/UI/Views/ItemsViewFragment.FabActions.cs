/*
 * Runs the floating action buttons of the items fragment and the dialogs they open. Each click
 * handler configures one of the fragment's shared dialogs (confirm, multi-option, input, browser,
 * details) and shows it under a tag string. When the user answers, the two result handlers switch
 * on that tag to pick the action, so a tag passed to Show must match a string tested there
 * exactly. Bulk actions mostly send the selected items to a remote or download-manager call with
 * one of the fragment's request id fields, then clear the adapter selection and call
 * UpdateSelectAllStatus so the select-all state matches the emptied selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using xdm;
using Directory = Put.Io.Client.Android.Code.Classes.Entities.Directory;
using DownloadManager = xdm.DownloadManager;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        /// <summary>
        /// Single result handler for every confirmation shown through _confirmDialog; the branch is
        /// chosen by the tag the dialog was shown with, such as "RemoveFiles" or "CleanAllUploads".
        /// </summary>
        private void RemoveOrMoveFileConfirmDialog_OnOptionSelected(object sender,
            ConfirmDialog.DialogResult dialogResult)
        {
            // Dismissed before the result is checked, so the dialog closes whichever button was
            // pressed.
            _confirmDialog.Dismiss();

            // Every handler here labels Button2 "Yes", so only a confirmation goes on; "No" or any
            // other result leaves the selection untouched.
            if (dialogResult != ConfirmDialog.DialogResult.Button2) return;

            // The sender is the dialog itself, cast so its Tag can be read for dispatch.
            var dialog = (ConfirmDialog) sender;

            if (dialog.Tag == "RemoveFiles")
            {
                ShowLoadingDialog("Deleting Files", "Please wait while we delete the files selected...");
                // The selection is copied into an array before DeselectAllFiles runs, so the
                // delete request still gets the files after the adapter selection is cleared. The
                // cast assumes the list currently shows the file adapter.
                _currentDirectory.DeleteFiles(_requestIdFiles, ((FileItemAdapter) _lstFileList.GetAdapter()).SelectedFiles.ToArray());
                _fileItemAdapter.DeselectAllFiles();
                UpdateSelectAllStatus();
            }
            else if (dialog.Tag == "RemoveTransfers")
            {
                ShowLoadingDialog("Deleting Transfers", "Please wait while we delete the transfers selected...");
                // Same pattern as files: the selected transfers are copied to an array first and
                // _rootDirectory is passed along with them.
                Transfer.Remove(_requestIdTransfers, ((TransferItemAdapter) _lstFileList.GetAdapter()).SelectedTransfers.ToArray(), _rootDirectory);
                _transferItemAdapter.DeselectAllTransfers();
                UpdateSelectAllStatus();
            }
            else if (dialog.Tag == "RemoveUploads" || dialog.Tag == "CleanAllUploads")
            {
                // "RemoveUploads" works on the current selection, while "CleanAllUploads" takes
                // every upload held by UploadCache.
                Upload[] allUploads =
                    (dialog.Tag == "RemoveUploads"
                        ? ((UploadItemAdapter) _lstFileList.GetAdapter()).SelectedUploads
                        : UploadCache.GetInstance().GetAllUploads().ToList()).ToArray();

                // Uploads that have finished (Cancelled, Failed or Success) can be removed from
                // the cache by their RequestId straight away.
                Upload[] removableUploads = allUploads.Where(i => i.Status == Upload.UploadStatus.Cancelled ||
                                                                  i.Status == Upload.UploadStatus.Failed ||
                                                                  i.Status == Upload.UploadStatus.Success).ToArray();

                // Uploads still Pending or Queued are not removed; they are queued for
                // cancellation instead. An upload with any other status falls into neither array
                // and is left as it is.
                Upload[] cancellableUploads = allUploads.Where(i => i.Status == Upload.UploadStatus.Pending ||
                                                                    i.Status == Upload.UploadStatus.Queued).ToArray();

                // Example: one Success and one Queued upload selected gives one removable and one
                // cancellable, so this branch shows the mixed message, queues the Queued one and
                // removes the Success one.
                if (cancellableUploads.Any() && removableUploads.Any())
                {
                    ShowInformation("Some of the uploads are queued for cancellation and the rest will be deleted.", "DefaultInformationDialog");

                    UploadCache.GetInstance().QueueForCancellation(cancellableUploads);
                    UploadCache.GetInstance().Remove(removableUploads.Select(i => i.RequestId).ToArray());

                    // The status-change handler is called with null and zero arguments only after
                    // something was removed, so the list refreshes; a cancellation-only request
                    // skips this call.
                    UploadCache_OnFileUploadStatusChanged(null, null, 0, 0, 0);
                }
                else if (cancellableUploads.Any())
                {
                    ShowInformation("The uploads you requested are queued for cancellation.", "DefaultInformationDialog");
                    UploadCache.GetInstance().QueueForCancellation(cancellableUploads);
                }
                else if (removableUploads.Any())
                {
                    UploadCache.GetInstance().Remove(removableUploads.Select(i => i.RequestId).ToArray());
                    UploadCache_OnFileUploadStatusChanged(null, null, 0, 0, 0);
                }

                // Selection is cleared in every upload case, including when neither array had
                // items and nothing was done.
                _uploadItemAdapter.DeselectAllUploads();
                UpdateSelectAllStatus();
            }
            else if (dialog.Tag == "RemoveDownloads")
            {
                // Each selected download is removed by its id; a null DownloadId becomes the
                // default value of its type through GetValueOrDefault.
                DownloadProgress[] items = _downloadItemAdapter.SelectedItems;

                foreach (DownloadProgress item in items)
                {
                    DownloadManager.Instance.Remove(item.Details.DownloadId.GetValueOrDefault());
                }

                _downloadItemAdapter.DeselectAllItems();
                UpdateSelectAllStatus();
            }
            else if (dialog.Tag == "PauseDownloads")
            {
                // Only the items returned by GetSelectedOngoingDownloads are paused, not the whole
                // selection.
                DownloadProgress[] items = GetSelectedOngoingDownloads();

                // With nothing to pause the handler returns before deselecting, so the user's
                // selection stays in place.
                if (!items.Any())
                {
                    ShowInformation("None of the selected downloads can be paused.", "DefaultInformationDialog");
                    return;
                }

                foreach (DownloadProgress item in items)
                {
                    DownloadManager.Instance.Pause(item.Details.DownloadId.GetValueOrDefault());
                }

                _downloadItemAdapter.DeselectAllItems();
                UpdateSelectAllStatus();
            }
            else if (dialog.Tag == "ResumeDownloads")
            {
                // Mirrors the pause branch: only items from GetSelectedPausedDownloads are
                // resumed, and an empty result keeps the selection.
                DownloadProgress[] items = GetSelectedPausedDownloads();

                if (!items.Any())
                {
                    ShowInformation("None of the selected downloads can be resumed.", "DefaultInformationDialog");
                    return;
                }

                foreach (DownloadProgress item in items)
                {
                    DownloadManager.Instance.Resume(item.Details.DownloadId.GetValueOrDefault());
                }

                _downloadItemAdapter.DeselectAllItems();
                UpdateSelectAllStatus();
            }
            else if (dialog.Tag == "CleanAllDownloads")
            {
                // Cleans every item the download adapter holds, not only the selected ones.
                DownloadProgress[] items = _downloadItemAdapter.AllItems;
                foreach (DownloadProgress item in items)
                {
                    DownloadManager.Instance.Remove(item.Details.DownloadId.GetValueOrDefault());
                }

                _downloadItemAdapter.DeselectAllItems();
                UpdateSelectAllStatus();
            }
            else if (dialog.Tag == "CleanAllTransfers")
            {
                ShowLoadingDialog("Cleaning Transfers", "Please wait white we clean the completed transfers...");
                // Clears transfers through Transfer.RemoveAll with the transfers request id; the
                // confirmation message shown for this tag speaks of completed transfers.
                Transfer.RemoveAll(_requestIdTransfers);

                _transferItemAdapter.DeselectAllTransfers();
                UpdateSelectAllStatus();
            }
            else if (dialog.Tag == "RemoveCancelledFile")
            {
                ShowLoadingDialog("Deleting Files", "Please wait while we delete the file...");
                // _removeCancelledUpload is a delegate set elsewhere in the fragment; the
                // null-conditional call skips it when unset, though the loading dialog is still
                // shown.
                _removeCancelledUpload?.Invoke();
            }
            else if (dialog.Tag == "ConfirmRemoveSelectedTrash")
            {
                ShowLoadingDialog("Removing Trash Files", "Please wait while we remove the files selected...");
                // Read from the list view's current adapter, cast to the trash adapter, so the
                // trash view must be showing.
                var deletedFiles = ((TrashFileItemAdapter) _lstFileList.GetAdapter()).SelectedFiles;
                Trash.RemoveTrash(_requestIdTrashList, deletedFiles.ToList());

                _trashFileItemAdapter.DeselectAllFiles();
                UpdateSelectAllStatus();
            }
            else if (dialog.Tag == "ConfirmClearTrash")
            {
                ShowLoadingDialog("Clearing Trash Files", "Please wait while we clear all the files...");
                // Trash.Clear takes only the request id, with no file list, while the selection is
                // still cleared afterwards.
                Trash.Clear(_requestIdTrashList);

                _trashFileItemAdapter.DeselectAllFiles();
                UpdateSelectAllStatus();
            }
        }

        /// <summary>
        /// Result handler for the shared _multiOptionDialog; it dispatches on the dialog field's
        /// Tag, not on the sender, and selectedOption is the zero-based index in the options list
        /// that was set.
        /// </summary>
        private void MultiOptionDialog_OnOptionSelected(object sender,
            MultiOptionDialog.DialogResult result, int selectedOption,
            object context)
        {
            _multiOptionDialog.Dismiss();

            // A cancel result ends here, after the dialog has already been dismissed above.
            if (result == MultiOptionDialog.DialogResult.Cancel) return;

            switch (_multiOptionDialog.Tag)
            {
                // The selection is split into directories and plain files because the two are sent
                // to different requests.
                case "SelectMultipleFileDownloadMode":

                    List<File> selectedFiles = _fileItemAdapter.SelectedFiles;
                    File[] selectedDirectories = selectedFiles.Where(i => i is Directory).ToArray();
                    File[] selectedActualFiles = selectedFiles.Where(i => !(i is Directory)).ToArray();

                    switch (selectedOption)
                    {
                        // Option 0: each plain file asks for its own download link, and each
                        // directory becomes its own zip request, so three files and two folders
                        // give three link requests and two zips.
                        case 0:
                        {
                            ShowLoadingDialog("Creating Download Links",
                                "Asking, Put.io for private download links...");
                            foreach (File file in selectedActualFiles)
                            {
                                file.GetDownloadLink(_requestIdDownloadLink);
                            }

                            foreach (File directory in selectedDirectories)
                            {
                                Zip.CreateZip(_requestIdZip, true, new[] {directory});
                            }

                            break;
                        }
                        // Option 1: one zip request holds the whole selection, files and
                        // directories together; any other option index does nothing.
                        case 1:
                        {
                            ShowLoadingDialog("Creating Download Links",
                                "Asking, Put.io for private download links...");

                            Zip.CreateZip(_requestIdZip, true, selectedFiles.ToArray());

                            break;
                        }
                    }

                    break;

                case "SelectMultipleDownloadLinkMode":
                    // Copied into an array before DeselectAllFiles below, so the links dialog
                    // keeps its items once the selection is cleared.
                    File[] selectedItemsToDownload = _fileItemAdapter.SelectedFiles.ToArray();

                    // Index 0 means individual downloads and every other index means a single
                    // archive, matching the option order set in FabGetDownloadLinks_OnClick.
                    _downloadLinkDialog.SetDownloads(selectedItemsToDownload,
                        selectedOption == 0
                            ? DownloadLinksDialog.DownloadMethod.Individual
                            : DownloadLinksDialog.DownloadMethod.SingleArchive);

                    _downloadLinkDialog.Show(Activity.SupportFragmentManager, "ShowDownloadLinkDialog");

                    _fileItemAdapter.DeselectAllFiles();
                    UpdateSelectAllStatus();
                    break;

                case "ItemsFragmentView.ShareFilesSelectReceiverType":

                    // Index 0 ("Friend(s) from Put.io") opens the friend picker; any other index
                    // opens the share-by-email dialog.
                    if (selectedOption == 0)
                        _selectFriendsDialog.Show(Activity.SupportFragmentManager,
                            "ItemsFragmentView.ShareFilesSelectReceivers");
                    else
                        _shareFileDialog.Show(Activity.SupportFragmentManager, "ShowSelectedShareFileDialog");
                    break;
            }
        }

        /// <summary>
        /// Any focus change, gained or lost, runs the main button's click handler with _fabMain as
        /// sender, since the event args are not checked.
        /// </summary>
        private void FabMain_OnFocusChange(object sender, View.FocusChangeEventArgs focusChangeEventArgs)
        {
            FabMain_OnClick(_fabMain, EventArgs.Empty);
        }

        private void FabUploadFile_OnClick(object sender, EventArgs eventArgs)
        {
            // The local file browser only opens once storage write permission is held; otherwise a
            // permission request is made instead and the browser is not shown.
            if (Utilities.Utilities.CheckAndGrantPermission(Context, global::Android.Manifest.Permission.WriteExternalStorage))
            {
                _localFileBrowser.SetTitle("Select a File");
                _localFileBrowser.Show(Activity.SupportFragmentManager, "UploadFile");
            }
            else
            {
                // CODE_GrantStoragePermissionsRequestCode is the request code the permission result comes back with, so the result
                // handler has to check for the same number.
                RequestPermissions(
                    new[] {global::Android.Manifest.Permission.WriteExternalStorage}, Constants.CODE_GrantStoragePermissionsRequestCode);
            }
        }

        private void FabClearDownloads_OnClick(object sender, EventArgs eventArgs)
        {
            // The check asks DownloadManager for its downloads, while the confirmed
            // "CleanAllDownloads" action removes the items held by the download adapter.
            if (DownloadManager.Instance.GetAllDownloads().Any())
            {
                _confirmDialog.SetMessage("You sure, you want to remove all the downloads ?");
                _confirmDialog.SetButton1Text("No");
                _confirmDialog.SetButton2Text("Yes");
                _confirmDialog.Show(Activity.SupportFragmentManager, "CleanAllDownloads");
            }
            else
            {
                ShowInformation("There aren't any downloads to remove.", "DefaultInformationDialog");
            }
        }

        private void FabResumeSelectedDownloads_OnClick(object sender, EventArgs eventArgs)
        {
            // No filtering happens here; the check for which selected downloads are paused is done
            // only after the user confirms.
            _confirmDialog.SetMessage("You sure, you want to resume all the selected downloads ?");
            _confirmDialog.SetButton1Text("No");
            _confirmDialog.SetButton2Text("Yes");
            _confirmDialog.Show(Activity.SupportFragmentManager, "ResumeDownloads");
        }

        private void FabStopSelectedDownloads_OnClick(object sender, EventArgs eventArgs)
        {
            _confirmDialog.SetMessage("You sure, you want to stop all the selected downloads ?");
            _confirmDialog.SetButton1Text("No");
            _confirmDialog.SetButton2Text("Yes");
            _confirmDialog.Show(Activity.SupportFragmentManager, "PauseDownloads");
        }

        private void FadAddTorrent_OnClick(object sender, EventArgs eventArgs)
        {
            // Reset is called before each show so the torrent dialog starts from a clean state.
            _torrentUploadMethodsDialog.Reset();
            _torrentUploadMethodsDialog.Show(Activity.SupportFragmentManager, "TorrentAddingMethodsDialog");
        }

        private void FabDeleteSelectedItems_OnClick(object sender, EventArgs eventArgs)
        {
            // The helper returns noun, tag and verb in that fixed order, which these index
            // positions depend on.
            string[] validItems = GetDeleteDialogOptionValues(_currentViewType);
            string itemsNoun = validItems[0], dialogTag = validItems[1], verb = validItems[2];

            // Example: in the file view the message reads "You sure, you want to delete these
            // files ? " and the dialog is tagged "RemoveFiles".
            _confirmDialog.SetMessage(
                "You sure, you want to " + verb + " these " + itemsNoun + " ? ");
            _confirmDialog.SetButton1Text("No");
            _confirmDialog.SetButton2Text("Yes");
            _confirmDialog.Show(Activity.SupportFragmentManager, dialogTag);
        }

        /// <summary>
        /// Maps the view type to a delete prompt. File gives "delete"/"files"/"RemoveFiles";
        /// Downloads gives "remove"/"downloads"/"RemoveDownloads"; Transfers and Uploads use
        /// "terminate/delete" with their own noun and tag. Any other view type falls through to the
        /// downloads noun and tag with the verb "terminate/delete".
        /// </summary>
        private string[] GetDeleteDialogOptionValues(PutIoViewType viewType)
        {
            string noun = "", tag = "", verb = "";

            if (viewType == PutIoViewType.File)
                verb = "delete";
            else if (viewType == PutIoViewType.Downloads)
                verb = "remove";
            else
                verb = "terminate/delete";

            if (viewType == PutIoViewType.File)
                noun = "files";
            else if (viewType == PutIoViewType.Transfers)
                noun = "transfers";
            else if (viewType == PutIoViewType.Uploads)
                noun = "uploads";
            else
                noun = "downloads";

            if (viewType == PutIoViewType.File)
                tag = "RemoveFiles";
            else if (viewType == PutIoViewType.Transfers)
                tag = "RemoveTransfers";
            else if (viewType == PutIoViewType.Uploads)
                tag = "RemoveUploads";
            else
                tag = "RemoveDownloads";

            return new[] { noun, tag, verb };
        }

        private void FabMoveSelectedFiles_OnClick(object sender, EventArgs eventArgs)
        {
            // Opens the remote folder picker tagged "RemoveFolderListing"; the move itself is not
            // started here.
            _remoteFolderBrowser.Show(Activity.SupportFragmentManager, "RemoteFolderListing");
        }

        private void FabCleanAllItems_OnClick(object sender, EventArgs eventArgs)
        {
            // Only the transfers and uploads views have a clean-all action; in any other view the
            // click does nothing.
            if (_currentViewType == PutIoViewType.Transfers)
            {
                _confirmDialog.SetMessage("You sure, you want to clear all the completed transfers ? ");
                _confirmDialog.SetButton1Text("No");
                _confirmDialog.SetButton2Text("Yes");
                _confirmDialog.Show(Activity.SupportFragmentManager, "CleanAllTransfers");
            }
            else if (_currentViewType == PutIoViewType.Uploads)
            {
                _confirmDialog.SetMessage("You sure, you want to clean all the uploads ? ");
                _confirmDialog.SetButton1Text("No");
                _confirmDialog.SetButton2Text("Yes");
                _confirmDialog.Show(Activity.SupportFragmentManager, "CleanAllUploads");
            }
        }

        private void FabRenameSelectedFile_OnClick(object sender, EventArgs eventArgs)
        {
            // Renaming only applies in the file view.
            if (_currentViewType != PutIoViewType.File) return;

            List<File> filesToRename = _fileItemAdapter.SelectedFiles;
            // More than one selected file is treated as a state that should not be reached: a
            // toast is shown and nothing is renamed.
            if (filesToRename.Count > 1)
            {
                Utilities.Utilities.ShowToast(Context,
                    "The application reached a point which the application should not have met. Please inform the developer of this occurrence.",
                    ToastLength.Long);
                return;
            }

            // First() needs at least one selected file, so this path assumes the selection is not
            // empty.
            File selectedFileToRename = filesToRename.First();

            // The current name is prefilled with file-style highlighting, and the prompt text
            // depends on whether the item's TypeOfFile is Folder.
            _fileNameInputDialog.SetInputText(selectedFileToRename.FileName,
                InputDialog.SelectionHighlightType.AsFile);
            _fileNameInputDialog.SetMessage(
                selectedFileToRename.TypeOfFile == FileType.Folder
                    ? "Enter the folder name"
                    : "Enter the file name");
            _fileNameInputDialog.Show(Activity.SupportFragmentManager, "FolderRenameNameInput",
                FileNameType.FileWithinFolder);
        }

        private void FabViewInformation_OnClick(object sender, EventArgs eventArgs)
        {
            File[] filesToView = _fileItemAdapter.SelectedFiles.ToArray();

            // Exactly one file is shown directly; zero or several are wrapped in a
            // CollectionOfFiles, so an empty selection still opens the dialog with an empty
            // collection.
            if (filesToView.Length == 1)
            {
                _itemInformationDialog.SetMessage("File Details");
                _itemInformationDialog.SetObject(filesToView.First());
            }
            else
            {
                _itemInformationDialog.SetMessage("File Details");
                _itemInformationDialog.SetObject(new CollectionOfFiles(filesToView));
            }

            _itemInformationDialog.Show(Activity.SupportFragmentManager, "ShowItemDetails");
        }

        private void FabGetDownloadLinks_OnClick(object sender, EventArgs eventArgs)
        {
            File[] filesToDownload = _fileItemAdapter.SelectedFiles.ToArray();

            // Exactly one selected item is handled at once; zero or several go to the mode
            // question in the else branch.
            if (filesToDownload.Length == 1)
            {
                var selectedFile = filesToDownload.First();
                // A single directory is offered as one archive, since only a plain file's
                // SimpleDownloadUrl is copied to the clipboard below.
                if (selectedFile is Directory)
                {
                    _downloadLinkDialog.SetDownloads(filesToDownload, DownloadLinksDialog.DownloadMethod.SingleArchive);
                    _downloadLinkDialog.Show(Activity.SupportFragmentManager, "ShowDownloadLinkDialog");
                }
                else
                {
                    var clipboard =
                        (ClipboardManager) Context.GetSystemService(Context.ClipboardService);

                    // Puts the file's SimpleDownloadUrl on the system clipboard as plain text
                    // labelled "Put.io Download Links".
                    var clip = ClipData.NewPlainText("Put.io Download Links",
                        filesToDownload.First().SimpleDownloadUrl);

                    clipboard.PrimaryClip = clip;

                    Utilities.Utilities.ShowToast(Context,
                        "The download link was copied to the clipboard successfully !",
                        ToastLength.Long);
                }

                _fileItemAdapter.DeselectAllFiles();
                UpdateSelectAllStatus();
            }
            else
            {
                // The option order must match the handler, where index 0 means individual and any
                // other index means archive.
                var downloadMethodOptions = new[]
                {
                    "As individual downloads", "As a single archive"
                };

                _multiOptionDialog.SetMessage("How would you like to download ?");
                _multiOptionDialog.SetOptions(downloadMethodOptions);
                // Preselects index 1, the single archive.
                _multiOptionDialog.SetSelectedOption(1);

                // Skips Show when a fragment with this tag is already attached, so repeated taps
                // do not open a second copy.
                if (Activity.SupportFragmentManager.FindFragmentByTag("SelectMultipleDownloadLinkMode") == null)
                    _multiOptionDialog.Show(Activity.SupportFragmentManager, "SelectMultipleDownloadLinkMode");
            }
        }

        private void FabShareSelectedFile_OnClick(object sender, EventArgs eventArgs)
        {
            var selectedFiles = _fileItemAdapter.SelectedFiles;

            // A null or empty selection ends the handler with no dialog.
            if (selectedFiles == null || !selectedFiles.Any()) return;

            // True when at least one selected item is not a Video; such a mix can only be shared
            // with friends.
            var contains = selectedFiles.Any(i => !(i is Video));
            var canShareWithFriends = FriendCache.GetInstance().AvailableFriendCount > 0;

            // Non-video selections need friends: with none available, only the information message
            // is shown.
            if (contains)
            {
                if (canShareWithFriends)
                    _selectFriendsDialog.Show(Activity.SupportFragmentManager, "ItemsFragmentView.ShareFilesSelectReceivers");
                else
                    ShowInformation(
                        "Looks like you don't have any friends on Put.io yet. You can share videos, one at a time with anyone, though.",
                        "DefaultInformationDialog");
            }
            else
            {
                // From here on every selected item is a Video.
                if (canShareWithFriends)
                {
                    // Several videos with friends available go straight to the friend picker,
                    // without the friend-or-email choice.
                    if (selectedFiles.Count > 1)
                    {
                        _selectFriendsDialog.Show(Activity.SupportFragmentManager, "ItemsFragmentView.ShareFilesSelectReceivers");
                    }
                    else
                    {
                        // A single video may go to friends or by email; the index chosen here is
                        // handled by the "ShareFilesSelectReceiverType" case in
                        // MultiOptionDialog_OnOptionSelected.
                        var options =
                            new[] {"Friend(s) from Put.io", "Someone else (by Email)"};
                        _multiOptionDialog.SetMessage("With whom would you like to share " +
                                                      (selectedFiles.Count == 1 ? "this file ?" : "these files ?"));
                        _multiOptionDialog.SetOptions(options);
                        _multiOptionDialog.SetSelectedOption(0);

                        // Shown only when no fragment with this tag is attached yet, so repeated
                        // taps do not stack dialogs.
                        if (Activity.SupportFragmentManager.FindFragmentByTag("ItemsFragmentView.ShareFilesSelectReceiverType") == null)
                            _multiOptionDialog.Show(Activity.SupportFragmentManager, "ItemsFragmentView.ShareFilesSelectReceiverType");
                    }
                }
                else
                {
                    // Without friends, only one video can be shared, by email; more than one gets
                    // the information message instead.
                    if (selectedFiles.Count == 1)
                        _shareFileDialog.Show(Activity.SupportFragmentManager, "ShowSelectedShareFileDialog");
                    else
                        ShowInformation(
                            "Looks like you don't have any friends on Put.io yet. You can share videos, one at a time with anyone, though.",
                            "DefaultInformationDialog");
                }
            }
        }
    }
}
