/*
 * Handles taps, long presses and action buttons from the file, upload, download and trash list
 * adapters of the items fragment, and mirrors download manager events into the download list. Once
 * any item in a list is selected, a tap toggles that item's selection instead of opening it. With
 * nothing selected, a folder tap requests its listing through the shared directory request
 * container, and any other file goes to OnSpecialFileSelected. Each download callback posts its
 * work through Activity.RunOnUiThread, so it does nothing while the fragment has no activity. On
 * the UI thread it wraps the DownloadDetails in a new DownloadProgress and adds, updates or
 * removes it in the download adapter.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.IO;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Put.Io.Client.Android.Code.Classes.UI.Views;
using Uri = Android.Net.Uri;
using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Java.Security;
using Java.Security.Cert;
using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.Utilities;
using xdm;
using Environment = Android.OS.Environment;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        private PutIoViewType _currentViewType = PutIoViewType.Unknown;
        private readonly OvershootInterpolator _overshootInterpolator = new OvershootInterpolator();
        /// <summary>
        /// Each container holds the ids for one kind of request, so the requests of one kind can be
        /// tracked apart from the others.
        /// </summary>
        private readonly RequestIdListContainer _requestIdFiles = new RequestIdListContainer();
        private readonly RequestIdListContainer _requestIdTransfers = new RequestIdListContainer();
        private readonly RequestIdListContainer _requestIdTransferCompleteRetriever = new RequestIdListContainer();

        private readonly RequestIdListContainer _requestIdDownloadLink = new RequestIdListContainer();
        private readonly RequestIdListContainer _requestIdZip = new RequestIdListContainer();
		/// <summary>
		/// Single-id container rather than a list: both FileItemAdapter_OnItemClick and
		/// UploadItemAdapter_OnGoToFileClicked pass this same instance to GetFileList.
		/// </summary>
		private readonly RequestIdContainer _requestIdDirListRetrieval = new RequestIdContainer();

		private readonly RequestIdListContainer _requestIdTorrentCompleteFileDetails = new RequestIdListContainer();
		private readonly RequestIdListContainer _requestIdTorrentUpload = new RequestIdListContainer();

		private readonly RequestIdListContainer _requestIdTrashList = new RequestIdListContainer();
		private readonly RequestIdListContainer _requestIdExtractionRequest = new RequestIdListContainer();
		private readonly RequestIdListContainer _requestIdAllExtractions = new RequestIdListContainer();

		private readonly RequestIdListContainer _requestIdSearchResults = new RequestIdListContainer();

        public static int ActivityCodeSelectFile = 4660;

        /// <summary>
        /// While a selection exists, a tap acts like a long press and then refreshes select mode
        /// with true, and nothing is opened or navigated.
        /// </summary>
        private void FileItemAdapter_OnItemClick(object sender, int e)
        {
            if (_fileItemAdapter.IsAnyFileSelected)
            {
                FileItemAdapter_OnItemLongPressed(sender, e);
                _fileItemAdapter.UpdateSelectMode(true);
                return;
            }

            var fileItemView = sender as FileItemView;

            if (fileItemView != null)
            {
                // Drops any saved scroll state stored under the tapped item's id, so that folder
                // is not restored to an older position; a null id is looked up as 0 through
                // GetValueOrDefault.
                if (_perFolderRecyclerViewState.ContainsKey(fileItemView.FileDetail.Id.GetValueOrDefault()))
                {
                    _perFolderRecyclerViewState.Remove(fileItemView.FileDetail.Id.GetValueOrDefault());
                }
            }

            if (fileItemView?.FileDetail is Directory directory)
            {
                // Leaves search mode and resets the activity's update timer before the new listing
                // is requested.
                _mainActivity.ToggleSearchState(false, true);
                _mainActivity.ResetFragmentUpdateTimer();

                ShowLoading();
                
                // First, get partial data
                var hasAnything = directory.HasAnything();
                
                directory.GetFileList(_requestIdDirListRetrieval, false);

                // With hasAnything true, two requests go out: false first, then true; otherwise
                // only the false request is sent.
                if (hasAnything)
                {
                    directory.GetFileList(_requestIdDirListRetrieval, true);
                }
            }
            else if (fileItemView?.FileDetail is Video)
            {
                OnSpecialFileSelected?.Invoke(sender, fileItemView.FileDetail);
            }
            else if (fileItemView?.FileDetail != null)
            {
                OnSpecialFileSelected?.Invoke(sender, fileItemView.FileDetail);
            }
        }

        private void FileItemAdapter_OnItemLongPressed(object sender, int e)
        {
            // Senders that are not a FileItemView are ignored; otherwise position e is flipped
            // according to the item's current IsSelected flag.
            if (!(sender is FileItemView fileItemView)) return;

            if (fileItemView.FileDetail.IsSelected)
            {
                _fileItemAdapter.DeselectFile(e);
            }
            else
            {
                _fileItemAdapter.SelectFile(e);
            }

            // Update activity title and options
            UpdateSelectAllStatus();
        }
        
        /// <summary>
        /// Opens the remote target of an upload row. Returns early when the sender is not an
        /// UploadItemView or the upload has no FileOnRemote id.
        /// </summary>
        private void UploadItemAdapter_OnGoToFileClicked(object sender, int i)
        {
            if (!(sender is UploadItemView uploadItemView) || uploadItemView.UploadDetail?.FileOnRemote == null) return;
            
            _mainActivity?.ToggleSearchState(false, true);

            PrepareForFileRetrieval(false);

            // A cache miss is treated below the same way as a folder.
            var localCopy = FileCache.GetInstance().Find(uploadItemView.UploadDetail.FileOnRemote.GetValueOrDefault());
            if (localCopy != null)
            {
                if (_perFolderRecyclerViewState.ContainsKey(localCopy.Id.GetValueOrDefault()))
                {
                    _perFolderRecyclerViewState.Remove(localCopy.Id.GetValueOrDefault());
                }
            }

            // Without a cached entry, or for a folder, a Directory is built from the id alone and
            // its listing is requested with true; only a cached non-folder entry goes to
            // OnSpecialFileSelected.
            if (localCopy == null || localCopy.TypeOfFile == FileType.Folder)
            {
                var directory = new Directory(uploadItemView.UploadDetail.FileOnRemote.GetValueOrDefault());
                
                directory.GetFileList(_requestIdDirListRetrieval, true);
                _mainActivity.ResetFragmentUpdateTimer();
                return;
            }

            OnSpecialFileSelected?.Invoke(sender, localCopy);
        }

        private void UploadItemAdapter_OnItemSelected(object sender, int i)
        {
            UpdateSelectAllStatus();
        }

        private void UploadItemAdapter_OnItemClick(object sender, int i)
        {
            // Taps only matter while some upload is selected; then they toggle that row like a
            // long press.
            if (!_uploadItemAdapter.IsAnyUploadSelected) return;
            UploadItemAdapter_OnItemLongPressed(sender, i);
            _uploadItemAdapter.UpdateSelectMode();
        }

        private void UploadItemAdapter_OnItemLongPressed(object sender, int i)
        {
            if (!(sender is UploadItemView uploadItemView)) return;

            if (uploadItemView.UploadDetail.IsSelected)
            {
                _uploadItemAdapter.DeselectUpload(i);
            }
            else
            {
                _uploadItemAdapter.SelectUpload(i);
            }

            // Update activity title and options
            UpdateSelectAllStatus();
        }

        private void DownloadItemAdapter_OnOpenFileClicked(DownloadItemAdapter sender, DownloadProgress item, int index)
        {
            // Items without Details are ignored; otherwise DownloadManager.Instance opens the
            // file.
            if (item?.Details == null) return;
            DownloadManager.Instance.OpenFile(item.Details);
        }

        private void DownloadItemAdapter_OnItemSelected(DownloadItemAdapter sender, DownloadProgress item, int index)
        {
            UpdateSelectAllStatus();
        }
        
        private void DownloadItemAdapter_OnItemClick(DownloadItemAdapter sender, DownloadProgress item, int index)
        {
            // Only toggles while a selection exists; unlike the file and trash handlers, the
            // select-mode refresh lives in the long-press handler, so this path needs no extra
            // call.
            if (!_downloadItemAdapter.IsAnyItemSelected) return;
            DownloadItemAdapter_OnItemLongPressed(sender, item, index);
        }

        private void DownloadItemAdapter_OnItemLongPressed(DownloadItemAdapter sender, DownloadProgress item, int index)
        {
            // The passed item's IsSelected flag decides the direction, and index picks the row to
            // change.
            if (item.IsSelected)
            {
                _downloadItemAdapter.DeselectItem(index);
            }
            else
            {
                _downloadItemAdapter.SelectItem(index);
            }
            _downloadItemAdapter.UpdateSelectMode();

            // Update activity title and options
            UpdateSelectAllStatus();
        }

        /// <summary>
        /// Ongoing and Queued both count as ongoing here, just as Paused and Stopped both count as
        /// paused below.
        /// </summary>
        private DownloadProgress[] GetSelectedOngoingDownloads()
        {
            return _downloadItemAdapter.SelectedItems.Where(i => i.Details.DownloadStatus == DownloadManager.Status.Ongoing || i.Details.DownloadStatus == DownloadManager.Status.Queued)
                .ToArray();
        }

        private DownloadProgress[] GetSelectedPausedDownloads()
        {
            return _downloadItemAdapter.SelectedItems.Where(i => i.Details.DownloadStatus == DownloadManager.Status.Paused || i.Details.DownloadStatus == DownloadManager.Status.Stopped)
                .ToArray();
        }

        private bool AreAllSelectedDownloadsPaused()
        {
            // The empty guard matters: with no selection both counts are 0, and 0 == 0 would
            // otherwise report true. Example: 3 selected, 2 Paused and 1 Stopped gives 3 == 3,
            // true; one Ongoing among them gives 2 != 3, false.
            if (!_downloadItemAdapter.SelectedItems.Any())
                return false;

            return GetSelectedPausedDownloads().Length == _downloadItemAdapter.SelectedItemCount;
        }

        private bool AreAllSelectedDownloadsOngoing()
        {
            // Same empty-selection guard; for example 2 Queued plus 1 Ongoing out of 3 selected
            // gives 3 == 3, true.
            if (!_downloadItemAdapter.SelectedItems.Any())
                return false;

            return GetSelectedOngoingDownloads().Length == _downloadItemAdapter.SelectedItemCount;
        }

        private void TrashFileItemAdapter_OnItemSelected(object sender, int i)
        {
            UpdateSelectAllStatus();
        }

        private void TrashFileItemAdapter_OnItemClick(object sender, int i)
        {
            // With nothing selected a tap on a trash row does nothing, since this list has no open
            // action.
            if (_trashFileItemAdapter.IsAnyFileSelected)
            {
                TrashFileItemAdapter_OnItemLongPressed(sender, i);
                _trashFileItemAdapter.UpdateSelectMode(true);
            }
        }

        private void TrashFileItemAdapter_OnItemLongPressed(object sender, int i)
        {
            if (!(sender is TrashFileItemView fileItemView)) return;

            if (fileItemView.FileDetail.IsSelected)
            {
                _trashFileItemAdapter.DeselectFile(i);
            }
            else
            {
                _trashFileItemAdapter.SelectFile(i);
            }

            // Update activity title and options
            UpdateSelectAllStatus();
        }

        private void DownloadManager_OnDownloadAdded(object sender, DownloadDetails downloadDetails)
        {
            // A new download adds a row and rechecks the empty state; the other events only
            // replace an existing row's progress through Update.
            Activity?.RunOnUiThread(() =>
            {
                _downloadItemAdapter.AddItem(new DownloadProgress(downloadDetails));
                UpdateEmptyStatus();
            });
        }

        private void DownloadManager_OnDownloadStarted(object sender, DownloadDetails downloadDetails, long totalSize)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The started event resets the row to 0 downloaded out of the reported totalSize.
                _downloadItemAdapter.Update(new DownloadProgress(downloadDetails, 0L, totalSize));
            });
        }

        private void DownloadManager_OnDownloadCancelled(object sender, DownloadDetails downloadDetails)
        {
            Activity?.RunOnUiThread(() =>
            {
                _downloadItemAdapter.Update(new DownloadProgress(downloadDetails));
            });
        }

        private void DownloadManager_OnDownloadErrorOccurred(object sender, DownloadDetails downloadDetails,
            DownloadManager.Exception errorDetails)
        {
            // The row is refreshed first; the generic message is replaced only for the
            // NoMoreSpaceLeft reason.
            Activity?.RunOnUiThread(() => 
            {
                _downloadItemAdapter.Update(new DownloadProgress(downloadDetails));

                var message = "There was some issue and we couldn't download the file '" + downloadDetails.FileName + "'.";
                
                if (errorDetails.ReasonType == DownloadManager.Exception.Type.NoMoreSpaceLeft)
                {
                    message = "Looks like there isn't enough space to download the file '" + downloadDetails.FileName + "'.";
                }
                
                // The toast uses the application context rather than the fragment's activity.
                Utilities.Utilities.ShowToast(global::Android.App.Application.Context, message, ToastLength.Long);
            });
        }

        private void DownloadManager_OnDownloadProgressChanged(object sender, DownloadDetails downloadDetails, long downloadedSize, long totalSize)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Every progress report builds a new DownloadProgress from the reported counts,
                // e.g. 512 of 2048 shows the row a quarter done.
                _downloadItemAdapter.Update(new DownloadProgress(downloadDetails, downloadedSize, totalSize));
            });
        }

        private void DownloadManager_OnDownloadCompleted(object sender, DownloadDetails downloadDetails)
        {
            Activity?.RunOnUiThread(() =>
            {
                _downloadItemAdapter.Update(new DownloadProgress(downloadDetails));
                // The completion toast also uses the application context and names the downloaded
                // file.
                Utilities.Utilities.ShowToast(global::Android.App.Application.Context, "We managed to download the file, '" + downloadDetails.FileName + "'. Please visit the 'Downloads' tab to open the file.", ToastLength.Long);
            });
        }

        private void DownloadManager_OnDownloadResumed(object sender, DownloadDetails downloadDetails)
        {
            Activity?.RunOnUiThread(() =>
            {
                _downloadItemAdapter.Update(new DownloadProgress(downloadDetails));
            });
        }

        private void DownloadManager_OnDownloadStopped(object sender, DownloadDetails downloadDetails)
        {
            Activity?.RunOnUiThread(() =>
            {
                _downloadItemAdapter.Update(new DownloadProgress(downloadDetails));
            });
        }

        private void DownloadManagerOnDownloadRemoved(object sender, DownloadDetails downloadDetails)
        {
            Activity?.RunOnUiThread(() =>
            {
                // RemoveItem receives a new DownloadProgress wrapping the details rather than the
                // row object held by the adapter, and the empty state is rechecked after removal.
                _downloadItemAdapter.RemoveItem(new DownloadProgress(downloadDetails));
                UpdateEmptyStatus();
            });
        }
    }
}
