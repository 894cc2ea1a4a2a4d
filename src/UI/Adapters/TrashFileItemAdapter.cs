/*
 * Backs the trash list: it holds every deleted file in _files and the rows currently shown in
 * _filteredFiles, which is built from the last filter text. Selection lives on each DeletedFile's
 * IsSelected flag. UpdateSelectMode turns select mode on while any file is selected, and in that
 * mode every row shows its checkbox. Row events from TrashFileItemView are forwarded to the
 * adapter's own events, and long presses and checkbox changes then refresh select mode. Image
 * downloads from the shared ImageCache trigger a rebind of the rows whose icon location matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Humanizer;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class TrashFileItemAdapter : RecyclerView.Adapter
    {
        private readonly Activity _context;
        private readonly List<DeletedFile> _files;
        /// <summary>
        /// When the filter is empty this is the same list instance as _files, so clearing or adding
        /// to one affects the other.
        /// </summary>
        private List<DeletedFile> _filteredFiles;
        private string _lastFilter;
        /// <summary>
        /// True while at least one file in _files is selected. OnBindViewHolder uses it to decide
        /// whether checkboxes are shown.
        /// </summary>
        private bool _selectAllModeEnabled;
        private readonly LinearLayoutManager _layoutManager;
        private bool _usesTabletLayout;

        public int SelectedFileCount => _files.Count(i => i.IsSelected);
        public bool IsAnyFileSelected => _files.Any(i => i.IsSelected);
        public List<DeletedFile> SelectedFiles => _files.Where(i => i.IsSelected).ToList();

        public event EventHandler<int> OnItemClick;
        public event EventHandler<int> OnItemSelected;
        public event EventHandler<int> OnItemLongPressed;

        public TrashFileItemAdapter(Activity context, RecyclerView recyclerView, List<DeletedFile> files)
        {
            _context = context;
            _filteredFiles = _files = files;
            _lastFilter = "";
            // Stable ids come from GetItemId, which returns each DeletedFile's Id.
            HasStableIds = true;
            _layoutManager = (LinearLayoutManager)recyclerView.GetLayoutManager();
            _usesTabletLayout = Utilities.Utilities.ShouldUseTabletLayout();

            // The adapter subscribes to the shared image cache while attached to a RecyclerView,
            // and unsubscribes when detached.
            ImageCache.GetInstance().OnImageDownloaded += TrashFileItemAdapter_OnImageDownloaded;
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // Removing before adding keeps a single subscription when the adapter is attached
            // again after the constructor has already subscribed.
            ImageCache.GetInstance().OnImageDownloaded -= TrashFileItemAdapter_OnImageDownloaded;
            ImageCache.GetInstance().OnImageDownloaded += TrashFileItemAdapter_OnImageDownloaded;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            ImageCache.GetInstance().OnImageDownloaded -= TrashFileItemAdapter_OnImageDownloaded;
            base.OnDetachedFromRecyclerView(recyclerView);
        }

        /// <summary>
        /// A null bitmap is ignored. Otherwise every visible row showing that icon location is
        /// rebound, and a location may match several rows.
        /// </summary>
        private void TrashFileItemAdapter_OnImageDownloaded(string imageLocation, Bitmap imageObj, object context)
        {
            if (imageObj == null)
                return;

            // NotifyItemChanged must run on the UI thread, so the scan is posted there. The loop
            // also reads _filteredFiles as it stands at that moment rather than when the image
            // finished downloading.
            _context?.RunOnUiThread(() =>
            {
                for (int i = 0; i < _filteredFiles.Count; i++)
                {
                    var iterationItem = _filteredFiles[i];
                    if (iterationItem.IconLocation != imageLocation)
                        continue;

                    NotifyItemChanged(i);
                }
            });
        }

        public void UpdateSelectMode(bool shouldUpdateUi = true)
        {
            // Select mode is derived from all files, not just the filtered ones, so a hidden
            // selected file keeps checkboxes visible.
            var anyFileSelected = IsAnyFileSelected;

            _selectAllModeEnabled = anyFileSelected;
            if (shouldUpdateUi)
                NotifyDataSetChanged();
        }

        public void AddFile(DeletedFile item)
        {
            _files.Add(item);
            Filter(_lastFilter, true);
        }

        public void RemoveFile(DeletedFile item)
        {
            _files.Remove(item);
            Filter(_lastFilter, true);
            UpdateSelectMode();
        }

        public List<DeletedFile> GetFiles()
        {
            return _files;
        }

        public void SetFiles(List<DeletedFile> files, bool resetSelectedStatus = true)
        {
            // When resetSelectedStatus is true, every incoming file starts unselected before the
            // carry-over step below.
            if (resetSelectedStatus)
            {
                foreach (var file in files)
                    file.IsSelected = false;
            }

            // Ids are taken from the old list so selection can be carried to new objects. For
            // example, if file 7 was selected and select mode is on, the incoming file with Id 7
            // becomes selected.
            var selectedFiles = _files.Where(i => i.IsSelected)
                                      .Select(i => i.Id)
                                      .ToArray();

            if (selectedFiles.Any())
            {
                var selectedFilesItem = files.Where(i => selectedFiles.Contains(i.Id));
                foreach (var selectedFilesIterationItem in selectedFilesItem)
                    selectedFilesIterationItem.IsSelected = _selectAllModeEnabled;
            }

            _files.Clear();
            _files.AddRange(files);
            // The UI refresh is skipped here because UpdateSelectMode, called next, notifies the
            // whole data set anyway.
            Filter(_lastFilter, shouldUpdateUi: false);
            UpdateSelectMode();
        }

        public void ClearFiles()
        {
            _files.Clear();
            _filteredFiles.Clear();
            UpdateSelectMode();
        }

        public void SelectAllFiles()
        {
            // Only rows matching the current filter are selected. Select mode is not recalculated
            // here, so checkbox visibility changes only on the next UpdateSelectMode.
            for (int i = 0; i < _filteredFiles.Count; i++)
            {
                var iterationItem = _filteredFiles[i];
                if (iterationItem.IsSelected)
                    continue;

                iterationItem.IsSelected = true;
                NotifyItemChanged(i);
            }
        }

        public void DeselectAllFiles()
        {
            // No per-row notification is sent here; the full refresh in UpdateSelectMode redraws
            // every row.
            for (int i = 0; i < _filteredFiles.Count; i++)
            {
                var iterationItem = _filteredFiles[i];
                if (!iterationItem.IsSelected)
                    continue;

                iterationItem.IsSelected = false;
            }

            UpdateSelectMode();
        }

        public void DeselectFile(DeletedFile fileToSelect)
        {
            // The file is found by Id in the full list. If it is already unselected the method
            // stops without notifying, and the row is redrawn only if it is in the filtered list.
            foreach (var file in _files)
            {
                if (file.Id != fileToSelect.Id)
                    continue;

                if (!file.IsSelected)
                    break;

                file.IsSelected = false;
                for (int i = 0; i < _filteredFiles.Count; i++)
                {
                    var iterationItem = _filteredFiles[i];
                    if (iterationItem.Id != fileToSelect.Id)
                        continue;

                    NotifyItemChanged(i);
                    break;
                }
                break;
            }
        }

        public void SelectFile(DeletedFile fileToSelect)
        {
            // This mirrors DeselectFile: it looks up the file by Id in _files and redraws only the
            // filtered row with that Id, if there is one.
            foreach (var file in _files)
            {
                if (file.Id != fileToSelect.Id)
                    continue;

                if (file.IsSelected)
                    break;

                file.IsSelected = true;
                for (int i = 0; i < _filteredFiles.Count; i++)
                {
                    var iterationItem = _filteredFiles[i];
                    if (iterationItem.Id != fileToSelect.Id)
                        continue;

                    NotifyItemChanged(i);
                    break;
                }
                break;
            }
        }

        public void ReapplyFilter()
        {
            Filter(_lastFilter);
        }

        /// <summary>
        /// Index refers to a position in the filtered list; an index out of range is swallowed by
        /// the empty catch.
        /// </summary>
        public void DeselectFile(int index)
        {
            try
            {
                var fileDetail = _filteredFiles[index];
                if (!fileDetail.IsSelected)
                    return;

                fileDetail.IsSelected = false;
                NotifyItemChanged(index);
            }
            catch
            {
            }
        }

        public void SelectFile(int index)
        {
            try
            {
                var fileDetail = _filteredFiles[index];
                if (fileDetail.IsSelected)
                    return;

                fileDetail.IsSelected = true;
                NotifyItemChanged(index);
            }
            catch
            {
            }
        }

        public override long GetItemId(int position)
        {
            // A null entry yields id 0.
            return _filteredFiles[position]?.Id ?? 0L;
        }

        public void Filter(string text, bool shouldUpdateUi = true)
        {
            // The text is trimmed and lowercased, and file names are lowercased before matching.
            // For example, "  PDF " matches "Report.pdf". Blank text restores the full list
            // instead of making a filtered copy.
            _lastFilter = text = text.Trim().ToLower();
            _filteredFiles = string.IsNullOrWhiteSpace(text) ?
                         _files :
                         _files.Where(i => i.FileName.ToLower().Contains(text))
                               .ToList();

            if (shouldUpdateUi)
                NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as TrashFileItemView;
            // Indexing happens before the type check, so a position outside the filtered list
            // throws even for a foreign holder.
            var itemDetails = _filteredFiles[position];
            if (viewHolder == null)
                return;

            // The thumbnail is reset before SetFile so a recycled row does not briefly keep
            // another file's image.
            viewHolder.Thumbnail.SetImageResource(Resource.Drawable.themed_file_small);
            viewHolder.SetFile(itemDetails);
            viewHolder.SelectFile.Visibility = _selectAllModeEnabled ? ViewStates.Visible : ViewStates.Gone;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The layout is chosen once, at construction, through the tablet check, so all rows
            // use the same layout.
            var view = LayoutInflater.From(parent.Context).Inflate(_usesTabletLayout ? Resource.Layout.File_Item_View_Trash_Detail : Resource.Layout.File_Item_View_Trash, parent, false);
            var holder = new TrashFileItemView(view);
            // Handlers are attached once per created holder, which is reused across binds.
            holder.OnItemClick += FileItem_OnItemClick;
            holder.OnItemSelected += FileItem_OnItemSelected;
            holder.OnItemLongPressed += FileItem_OnItemLongPressed;
            return holder;
        }

        public override void OnViewRecycled(Java.Lang.Object holder)
        {
        }

        private void FileItem_OnItemLongPressed(object sender, int e)
        {
            // External handlers run first, and select mode is recalculated afterwards from the
            // updated flags.
            OnItemLongPressed?.Invoke(sender, e);
            UpdateSelectMode();
        }

        private void FileItem_OnItemSelected(object sender, int e)
        {
            OnItemSelected?.Invoke(sender, e);
            UpdateSelectMode();
        }

        private void FileItem_OnItemClick(object sender, int e)
        {
            OnItemClick?.Invoke(sender, e);
        }

        /// <summary>
        /// The RecyclerView sees only filtered rows, while AllItemCount reports the full list.
        /// </summary>
        public override int ItemCount => _filteredFiles.Count;
        public int AllItemCount => _files.Count;
    }
}
