/*
 * Feeds a RecyclerView with the user's shared links, filters them by name and runs the
 * confirm-then-unshare flow for a tapped row. A tap on a row's button stores that link and opens
 * the confirm dialog. Choosing the second option shows the loading dialog and starts Unshare with
 * this adapter's request id container. The static unshared event later removes the link and closes
 * the loading dialog. Every list change goes through Filter, which rebuilds the visible list from
 * the full one, and the pending link and request ids can be saved to and restored from a Bundle
 * under a caller-chosen prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class SharedLinkItemAdapter : RecyclerView.Adapter
    {
        private LoadingDialog _loadingDialog;
        private string _assignedTagForLoadingDialog;

        private ConfirmDialog _confirmDialog;
        private string _assignedTagForConfirmDialog;

        private SharedLink _itemToBeRemoved;

        /// <summary>
        /// The full list is never reassigned. The caller's list passed to the constructor is
        /// changed in place, and GetSharedLinks hands that same object back.
        /// </summary>
        private readonly List<SharedLink> _sharedLinks;
        /// <summary>
        /// Either the same list object as _sharedLinks when no filter is set, or a separate
        /// filtered copy.
        /// </summary>
        private List<SharedLink> _filteredSharedLinks;
        /// <summary>
        /// The normalized form of the last filter, reapplied after every add, remove or replace.
        /// </summary>
        private string _lastFilter;

        private readonly AppCompatActivity _context;
        private readonly RecyclerView _recyclerView;

        /// <summary>
        /// Holds the ids of unshare requests started here, so result events can be told apart from
        /// ones started elsewhere.
        /// </summary>
        private readonly RequestIdListContainer _requestIdSharedLinkRelated;

        public override int ItemCount => _filteredSharedLinks.Count;

        public SharedLinkItemAdapter(AppCompatActivity context, RecyclerView recyclerView, List<SharedLink> sharedFiles)
        {
            _context = context;
            _filteredSharedLinks = _sharedLinks = sharedFiles;
            _lastFilter = "";
            _recyclerView = recyclerView;
            _requestIdSharedLinkRelated = new RequestIdListContainer();
            // Stable ids come from GetItemId, which uses the link Id.
            HasStableIds = true;

            // Subscribed right away. UnbindExternalEvents removes these handlers and
            // SetConfirmDialog reattaches them.
            ImageCache.GetInstance().OnImageDownloaded += ImageCache_OnImageDownloaded;
            SharedLink.OnSharedFileLinkUnshared += SharedLink_OnSharedFileLinkUnshared;
        }

        /// <summary>
        /// Only results whose request id this adapter issued close the loading dialog or stop the
        /// removal with an error toast. An unshare reported from elsewhere still removes the link
        /// from this list.
        /// </summary>
        private void SharedLink_OnSharedFileLinkUnshared(SharedLink sharedFile, RemoteActionStatus remoteActionStatus, long requestId)
        {
            _context?.RunOnUiThread(() =>
            {
                if (_requestIdSharedLinkRelated.RemoveIfExists(requestId))
                {
                    HideLoadingDialog();
                    if (remoteActionStatus != RemoteActionStatus.Success)
                    {
                        Utilities.Utilities.ShowToast(_context, "For some reason we couldn't unshare this file.",
                            ToastLength.Long);
                        return;
                    }
                }

                RemoveItem(sharedFile);
                NotifyDataSetChanged();
            });
        }

        public void OnSaveInstanceState(Bundle instanceStateToSave, string prefix)
        {
            // The pending link is stored as serialized JSON under
            // SharedLinkItemAdapterData.<prefix>.FileToRemove, so several adapters can share one
            // Bundle by using different prefixes.
            if (_itemToBeRemoved != null)
            {
                instanceStateToSave.PutString("SharedLinkItemAdapterData." + prefix + ".FileToRemove",
                    _itemToBeRemoved.Serialize());
            }

            _requestIdSharedLinkRelated?.SaveToBundle(instanceStateToSave, "SharedLinkItemAdapterData." + prefix);
        }

        public void OnRestoreInstanceState(Bundle savedInstanceState, string prefix)
        {
            if (savedInstanceState == null)
            {
                return;
            }

            if (savedInstanceState.ContainsKey("SharedLinkItemAdapterData." + prefix + ".FileToRemove"))
            {
                try
                {
                    string fileToRemoveJson = savedInstanceState.GetString("SharedLinkItemAdapterData." + prefix + ".FileToRemove");
                    JObject fileToRemoveJSonObj = JObject.Parse(fileToRemoveJson);
                    SharedLink sharedLink = RemoteEntityFactory.ParseSharedLink(fileToRemoveJSonObj);
                    // Prefers the cached instance with the same Id, so the later Unshare acts on
                    // that shared object, and uses the parsed copy when the cache has none. A
                    // parse failure is swallowed and leaves _itemToBeRemoved as it was.
                    _itemToBeRemoved = SharedFileCache.GetInstance().FindSharedLink(sharedLink.Id ?? long.MaxValue) ?? sharedLink;
                }
                catch(Exception) { }
            }

            _requestIdSharedLinkRelated.RestoreFromBundle(savedInstanceState, "SharedLinkItemAdapterData." + prefix);
        }

        public void SetLoadingDialog(LoadingDialog loadingDialog, string assignedTag = "ShowLoadingDialogInSharedLinksItemAdapter")
        {
            _loadingDialog = loadingDialog;
            _assignedTagForLoadingDialog = assignedTag;
        }

        public void SetConfirmDialog(ConfirmDialog confirmDialog, string assignedTag = "ShowConfirmDialogInSharedLinksItemAdapter")
        {
            _confirmDialog = confirmDialog;
            _assignedTagForConfirmDialog = assignedTag;

            // Removing before adding keeps each handler attached only once, even when this is
            // called repeatedly. It also reattaches the image and unshare handlers after
            // UnbindExternalEvents.
            _confirmDialog.OnOptionSelected -= ConfirmDialog_OnOptionSelected;
            _confirmDialog.OnOptionSelected += ConfirmDialog_OnOptionSelected;

            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            ImageCache.GetInstance().OnImageDownloaded += ImageCache_OnImageDownloaded;
            SharedLink.OnSharedFileLinkUnshared -= SharedLink_OnSharedFileLinkUnshared;
            SharedLink.OnSharedFileLinkUnshared += SharedLink_OnSharedFileLinkUnshared;
        }

        /// <summary>
        /// Expects SetConfirmDialog to have been called first, since it detaches from
        /// _confirmDialog directly.
        /// </summary>
        public void UnbindExternalEvents()
        {
            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            SharedLink.OnSharedFileLinkUnshared -= SharedLink_OnSharedFileLinkUnshared;
            _confirmDialog.OnOptionSelected -= ConfirmDialog_OnOptionSelected;
        }

        private void ShowLoadingDialog(string title, string content)
        {
            if (_context == null || _loadingDialog == null) { return; }

            DisplayMetrics metrics = _context.Resources.DisplayMetrics;

            _loadingDialog.SetTitle(title);
            _loadingDialog.SetContent(content);
            _loadingDialog.Show(_context.SupportFragmentManager, _assignedTagForLoadingDialog);
            // The dialog is sized after Show to six sevenths of the screen width using integer
            // math, so 1080 px gives 6480 / 7 = 925 px.
            _loadingDialog.SetSize(6 * metrics.WidthPixels / 7, WindowManagerLayoutParams.WrapContent);
        }

        private void ShowConfirmDialog(string content)
        {
            if (_context == null || _loadingDialog == null) { return; }

            DisplayMetrics metrics = _context.Resources.DisplayMetrics;

            _confirmDialog.SetMessage(content);
            _confirmDialog.Show(_context.SupportFragmentManager, _assignedTagForConfirmDialog);
            _confirmDialog.SetSize(6 * metrics.WidthPixels / 7, WindowManagerLayoutParams.WrapContent);
        }

        private void HideLoadingDialog()
        {
            if (_loadingDialog == null) { return; }

            try { _loadingDialog?.Dismiss(); } catch { }
        }

        private void HideConfirmDialog()
        {
            if (_confirmDialog == null) { return; }

            try { _confirmDialog?.Dismiss(); } catch { }
        }

        /// <summary>
        /// Only the second button confirms. Any other result just closes the dialog and leaves
        /// _itemToBeRemoved set.
        /// </summary>
        private void ConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult dialogResult)
        {
            _confirmDialog.Dismiss();
            if (dialogResult != ConfirmDialog.DialogResult.Button2) { return; }

            ShowLoadingDialog("Un-sharing Files", "Please wait while we unshare this file...");
            _itemToBeRemoved?.Unshare(_requestIdSharedLinkRelated);
        }

        /// <summary>
        /// The cache may raise this on any thread, so the refresh is posted to the UI thread. A
        /// null bitmap is ignored, and only visible rows whose screenshot location matches are
        /// redrawn.
        /// </summary>
        private void ImageCache_OnImageDownloaded(string imageLocation, global::Android.Graphics.Bitmap imageObj, object context)
        {
            if (imageObj == null)
            {
                return;
            }

            _context?.RunOnUiThread(() =>
            {
                for(int i = 0; i < _filteredSharedLinks.Count; i++)
                {
                    SharedLink sharedFile = _filteredSharedLinks[i];

                    if(sharedFile.UserFileInfo.ScreenshotLocation == imageLocation)
                    {
                        NotifyItemChanged(i);
                    }
                }
            });
        }

        public override long GetItemId(int position)
        {
            // A null Id maps to 0.
            return _filteredSharedLinks[position].Id ?? 0;
        }

        public List<SharedLink> GetSharedLinks()
        {
            return _sharedLinks;
        }

        public void AddItem(SharedLink sharedLink)
        {
            // Links match on Id, and two null Ids also count as equal. An existing match is
            // updated in place instead of gaining a second entry.
            SharedLink[] duplicates = _sharedLinks.Where(i => i.Id == sharedLink.Id).ToArray();

            if (duplicates.Any())
            {
                duplicates.First().Update(sharedLink);
            }
            else
            {
                _sharedLinks.Add(sharedLink);
            }

            Filter(_lastFilter);
        }

        public void RemoveItem(SharedLink sharedLink)
        {
            // Nothing changes if the link isn't in the list, but Filter runs and notifies either
            // way.
            _sharedLinks.Remove(sharedLink);

            Filter(_lastFilter);
        }

        public void SetSharedLinks(List<SharedLink> sharedFiles)
        {
            // Copies into the existing list rather than replacing it, so _filteredSharedLinks and
            // the GetSharedLinks result still point at current data.
            _sharedLinks.Clear();
            _sharedLinks.AddRange(sharedFiles);

            Filter(_lastFilter);
        }

        public void ClearSharedLinks()
        {
            _sharedLinks.Clear();
            // When no filter is set, both fields are the same list and the second clear does
            // nothing. With a filter set, it empties the separate copy.
            _filteredSharedLinks.Clear();
            NotifyDataSetChanged();
        }

        public void Filter(string text, bool update = true)
        {
            text = text ?? "";
            // The filter is trimmed and lowercased before it is stored, so "  Photo " becomes
            // "photo" and matches a link named "MyPhoto.jpg".
            text = (_lastFilter = text.Trim().ToLower());

            // A blank filter reuses the full list object itself instead of copying it.
            _filteredSharedLinks = string.IsNullOrWhiteSpace(text) ? _sharedLinks : _sharedLinks.Where(i => i.UserFileInfo.Name.ToLower().Contains(text)).ToList();

            // With update set to false, the visible list changes without notifying the
            // RecyclerView, so the caller must notify before the next layout.
            if(update)
            {
                NotifyDataSetChanged();
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            SharedLinkViewItem viewHolder = holder as SharedLinkViewItem;

            SharedLink sharedLink = _filteredSharedLinks[position];
            viewHolder?.SetSharedLinkDetail(sharedLink);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.recyclerview_shared_file_item, parent, false);

            SharedLinkViewItem viewHolder = new SharedLinkViewItem(itemView);
            // Subscribed once for each created holder. Rebinding only changes the link the holder
            // carries.
            viewHolder.OnUnshared += SharedFileItem_OnUnshared;
            
            return viewHolder;
        }

        private void SharedFileItem_OnUnshared(object sender, int i)
        {
            // Takes the holder's bound link instead of using the position argument, so a filter
            // change between bind and tap cannot pick the wrong item.
            _itemToBeRemoved = (sender as SharedLinkViewItem)?.SharedLinkDetail;

            ShowConfirmDialog("Are you sure to unshare this file ?");
        }
    }
}
