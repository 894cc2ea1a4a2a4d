/*
 * Feeds a RecyclerView with the shared-files list, showing only files whose name contains the last
 * filter text, and runs the unshare flow. A row's unshare button records that file and opens the
 * confirm dialog. Confirming shows the loading dialog and calls Unshare with this adapter's
 * request-id container, and the static unshare event later removes the file or shows an error
 * toast. The pending file and request ids survive activity recreation through the save and restore
 * methods. SetConfirmDialog must be called before UnbindExternalEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class SharedFileItemAdapter : RecyclerView.Adapter
    {
        private LoadingDialog        _loadingDialog;
        private string               _assignedTagForLoadingDialog;
        private ConfirmDialog        _confirmDialog;
        private string               _assignedTagForConfirmDialog;
        private SharedFile           _itemToBeRemoved;
        /// <summary>
        /// This is the caller's own list instance, so Add, Remove and Clear here also change the
        /// caller's list.
        /// </summary>
        private readonly List<SharedFile> _sharedFiles;
        /// <summary>
        /// Holds the same instance as _sharedFiles when the filter is empty, or a new list built by
        /// Filter. Positions and ItemCount refer to this list.
        /// </summary>
        private          List<SharedFile> _filteredSharedFile;
        /// <summary>
        /// Stored trimmed and lower-cased so that every list change can reapply it through Filter.
        /// </summary>
        private          string           _lastFilter;
        private readonly AppCompatActivity _context;
        private readonly RecyclerView      _recyclerView;
        /// <summary>
        /// Holds the ids of unshare requests started here, which tell this adapter's replies apart
        /// from unshare events for other requests.
        /// </summary>
        private readonly RequestIdListContainer _requestIdFileRelated;

        public override int ItemCount => _filteredSharedFile.Count;

        public SharedFileItemAdapter(AppCompatActivity context, RecyclerView recyclerView, List<SharedFile> sharedFiles)
        {
            _context             = context;
            _sharedFiles         = _filteredSharedFile = sharedFiles;
            _lastFilter          = "";
            _recyclerView        = recyclerView;
            _requestIdFileRelated= new RequestIdListContainer();
            HasStableIds         = true;
            // Both subscriptions are made here and are removed in UnbindExternalEvents, until which
            // the cache and SharedFile hold a reference to this adapter.
            ImageCache.GetInstance().OnImageDownloaded += ImageCache_OnImageDownloaded;
            SharedFile.OnSharedFileUnshared += SharedFile_OnSharedFileUnshared;
        }

        private void SharedFile_OnSharedFileUnshared(SharedFile sharedFile, RemoteActionStatus remoteActionStatus, long requestId)
        {
            _context?.RunOnUiThread(() =>
            {
                // Only replies to this adapter's own requests hide the dialog, and only they can
                // stop the removal, on failure. Any other unshare event, or a successful own
                // reply, removes the file.
                if (_requestIdFileRelated.RemoveIfExists(requestId))
                {
                    HideLoadingDialog();
                    if (remoteActionStatus != RemoteActionStatus.Success)
                    {
                        Utilities.Utilities.ShowToast(_context, "For some reason we couldn't unshare this file.", ToastLength.Long);
                        return;
                    }
                }

                RemoveSharedFile(sharedFile);
                NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Keys take the form SharedFileItemAdapterData.{prefix}.FileToRemove. With prefix "main",
        /// the pending file goes under "SharedFileItemAdapterData.main.FileToRemove", so several
        /// adapters can share one bundle.
        /// </summary>
        public void OnSaveInstanceState(Bundle instanceStateToSave, string prefix)
        {
            if (instanceStateToSave == null)
            {
                return;
            }

            if (_itemToBeRemoved != null)
            {
                instanceStateToSave.PutString($"SharedFileItemAdapterData.{prefix}.FileToRemove", _itemToBeRemoved.Serialize());
            }

            _requestIdFileRelated?.SaveToBundle(instanceStateToSave, $"SharedFileItemAdapterData.{prefix}");
        }

        public void OnRestoreInstanceState(Bundle savedInstanceState, string prefix)
        {
            if (savedInstanceState == null)
            {
                return;
            }

            if (savedInstanceState.ContainsKey($"SharedFileItemAdapterData.{prefix}.FileToRemove"))
            {
                try
                {
                    var   fileToRemoveString       = savedInstanceState.GetString($"SharedFileItemAdapterData.{prefix}.FileToRemove");
                    var   fileToRemoveJsonObj      = Newtonsoft.Json.Linq.JObject.Parse(fileToRemoveString);
                    SharedFile fileToRemove        = Classes.Entities.Helpers.RemoteEntityFactory.ParseSharedFile(fileToRemoveJsonObj);

                    if (fileToRemove != null)
                    {
                        // The cached instance with the same Id is preferred, falling back to the
                        // parsed copy when the cache returns null. A file without an Id is looked
                        // up under long.MaxValue. A parse failure is swallowed and leaves
                        // _itemToBeRemoved as it was.
                        _itemToBeRemoved = SharedFileCache.GetInstance().FindSharedFile(fileToRemove.Id ?? long.MaxValue) ?? fileToRemove;
                    }
                }
                catch (Exception ex)
                {
                    // ignored
                }
            }

            // A reply to an unshare started before recreation can then still hide the loading
            // dialog.
            _requestIdFileRelated.RestoreFromBundle(savedInstanceState, $"SharedFileItemAdapterData.{prefix}");
        }

        public void SetLoadingDialog(LoadingDialog loadingDialog, string assignedTag = "ShowLoadingDialogInSharedFilesItemAdapter")
        {
            _loadingDialog                = loadingDialog;
            _assignedTagForLoadingDialog = assignedTag;
        }


        public void SetConfirmDialog(ConfirmDialog confirmDialog, string assignedTag = "ShowConfirmDialogInSharedFilesItemAdapter")
        {
            _confirmDialog                = confirmDialog;
            _assignedTagForConfirmDialog = assignedTag;
            // Removing first keeps a single subscription when the same dialog is set more than
            // once.
            _confirmDialog.OnOptionSelected -= ConfirmDialog_OnOptionSelected;
            _confirmDialog.OnOptionSelected += ConfirmDialog_OnOptionSelected;
        }

        public void UnbindExternalEvents()
        {
            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            SharedFile.OnSharedFileUnshared -= SharedFile_OnSharedFileUnshared;
            // Throws if SetConfirmDialog was never called, because _confirmDialog is then null.
            _confirmDialog.OnOptionSelected -= ConfirmDialog_OnOptionSelected;
        }

        private void ShowLoadingDialog(string title, string content)
        {
            if (_context == null || _loadingDialog == null)
            {
                return;
            }

            // The width is six sevenths of the screen in whole pixels: 1080 px gives 6480 / 7 =
            // 925.
            var displayMetrics                    = _context.Resources.DisplayMetrics;
            _loadingDialog.SetTitle(title);
            _loadingDialog.SetContent(content);
            _loadingDialog.Show(_context.SupportFragmentManager, _assignedTagForLoadingDialog);
            _loadingDialog.SetSize(6 * displayMetrics.WidthPixels / 7, ViewGroup.LayoutParams.WrapContent);
        }

        private void ShowConfirmDialog(string content)
        {
            if (_context == null || _confirmDialog == null)
            {
                return;
            }

            var displayMetrics                    = _context.Resources.DisplayMetrics;
            _confirmDialog.SetMessage(content);         
            _confirmDialog.Show(_context.SupportFragmentManager, _assignedTagForConfirmDialog);
            _confirmDialog.SetSize(6 * displayMetrics.WidthPixels / 7, ViewGroup.LayoutParams.WrapContent);
        }

        private void HideLoadingDialog()
        {
            if (_loadingDialog == null)
            {
                return;
            }

            // Any exception from Dismiss is discarded, so hiding never fails its caller, such as
            // the unshare reply handler.
            try
            {
                _loadingDialog?.Dismiss();
            }
            catch
            {
                // ignored
            }
        }

        private void HideConfirmDialog()
        {
            if (_confirmDialog == null)
            {
                return;
            }

            try
            {
                _confirmDialog?.Dismiss();
            }
            catch
            {
                // ignored
            }
        }

        private void ConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult dialogResult)
        {
            _confirmDialog.Dismiss();
            // Only Button2 starts the unshare; any other option just closes the dialog. Unshare
            // receives the container that SharedFile_OnSharedFileUnshared checks reply ids
            // against.
            if (dialogResult != ConfirmDialog.DialogResult.Button2)
            {
                return; // Nothing to do here
            }

            ShowLoadingDialog("Un-sharing Files", "Please wait while we unshare this file...");
            _itemToBeRemoved?.Unshare(_requestIdFileRelated);
        }

        private void ImageCache_OnImageDownloaded(string imageLocation, global::Android.Graphics.Bitmap imageObj, object context)
        {
            if (imageObj == null)
            {
                return;
            }

            // Walks the filtered list because its indices are the adapter positions. Every row
            // using the downloaded icon location is refreshed, and a null bitmap changes nothing.
            _context?.RunOnUiThread(() =>
            {
                for (int i = 0; i < _filteredSharedFile.Count; i++)
                {
                    SharedFile item = _filteredSharedFile[i];
                    if (item.IconLocation == imageLocation)
                    {
                        NotifyItemChanged(i);
                    }
                }
            });
        }

        /// <summary>
        /// All files without an Id report 0.
        /// </summary>
        public override long GetItemId(int position)
        {
            return _filteredSharedFile[position].Id ?? 0;
        }


        public List<SharedFile> GetFiles()
        {
            return _sharedFiles;
        }

        public void AddSharedFile(SharedFile sharedFile)
        {
            // Matching is by Id, and two files with null Ids count as the same file. An existing
            // entry is updated in place, so it keeps its list position.
            var existingFile = _sharedFiles.Where(i => i.Id == sharedFile.Id).ToArray();
            if (existingFile.Any())
            {
                existingFile.First().Update(sharedFile);
            }
            else
            {
                _sharedFiles.Add(sharedFile);
            }
            // Reapplies the current filter, so a new or changed file appears only if its name
            // matches.
            Filter(_lastFilter, true);
        }

        public void RemoveSharedFile(SharedFile sharedFile)
        {
            _sharedFiles.Remove(sharedFile);
            Filter(_lastFilter, true);
        }

        public void SetSharedFiles(List<SharedFile> sharedFiles)
        {
            _sharedFiles.Clear();
            _sharedFiles.AddRange(sharedFiles);
            Filter(_lastFilter, true);
        }

        public void ClearSharedFiles()
        {
            _sharedFiles.Clear();
            // With no filter active, both fields hold the same list and this second Clear finds it
            // empty already; otherwise it empties the separate filtered copy.
            _filteredSharedFile.Clear();
            NotifyDataSetChanged();
        }

        public void Filter(string text, bool update = true)
        {
            // For example, "  Movie " becomes "movie" and keeps "My Movie.mkv". Null or
            // whitespace-only text shows every file by using _sharedFiles itself, with no copy.
            text                         = text ?? "";
            _lastFilter                  = text = text.Trim().ToLower();
            _filteredSharedFile          = string.IsNullOrWhiteSpace(text) ? _sharedFiles : _sharedFiles.Where(i => i.FileName.ToLower().Contains(text)).ToList();

            // With update false, only the list is swapped; the RecyclerView is not told until a
            // later notification.
            if (update)
            {
                NotifyDataSetChanged();
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            SharedFileViewItem viewHolder        = holder as SharedFileViewItem;
            var                sharedFile        = _filteredSharedFile[position];
            viewHolder?.SetSharedFileDetail(sharedFile);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var                viewMain          = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.shared_file_item_list_view, parent, false);
            SharedFileViewItem viewHolder        = new SharedFileViewItem(viewMain);
            // Each holder is subscribed once, when it is created, so recycling adds no handlers.
            viewHolder.OnUnshared += SharedFileItem_OnUnshared;

            return viewHolder;
        }

        private void SharedFileItem_OnUnshared(object sender, int i)
        {
            // Uses the holder's bound file rather than the position argument. The removal itself
            // waits for the confirm dialog's answer.
            _itemToBeRemoved = (sender as SharedFileViewItem)?.SharedFileDetail;
            ShowConfirmDialog("Are you sure to unshare this file ?");
        }
    } 
}
