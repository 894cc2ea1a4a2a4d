/*
 * Shows a list of Upload entries in a RecyclerView with text filtering and multi-selection,
 * keeping the lists itself instead of using a base adapter. _uploads holds every upload and
 * _filteredUploads holds the visible subset, which Filter recomputes from _lastFilter after each
 * change to _uploads. Row positions refer to the filtered list. UpdateSelectMode stores whether
 * any upload is selected in _selectAllModeEnabled, which OnBindViewHolder uses to show checkboxes
 * on every row. Row events from UploadItemView are re-raised as the adapter's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Put.Io.Client.Android.Code.Classes.Entities;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    class UploadItemAdapter : RecyclerView.Adapter
    {
        private readonly Activity _context;
        private readonly List<Code.Classes.Entities.Upload> _uploads;
        private List<Code.Classes.Entities.Upload> _filteredUploads;
        private string _lastFilter;
        private RecyclerView _recyclerView;
        /// <summary>
        /// Read by OnBindViewHolder and SetUploads; only UpdateSelectMode changes it.
        /// </summary>
        private bool _selectAllModeEnabled;

        public event EventHandler<int> OnItemClick;
        public event EventHandler<int> OnItemSelected;
        public event EventHandler<int> OnItemLongPressed;
        public event EventHandler<int> OnGoToFileClicked;

        public int SelectedUploadCount => _uploads.Count(i => i.IsSelected);

        public bool IsAnyUploadSelected => _uploads.Any(i => i.IsSelected);
        public List<Code.Classes.Entities.Upload> SelectedUploads => _uploads.Where(i => i.IsSelected).ToList();

        public UploadItemAdapter(Activity context, RecyclerView recyclerView, List<Code.Classes.Entities.Upload> uploads)
        {
            _context = context;
            // The caller's list becomes _uploads and, until the first filter, also the visible
            // list. _lastFilter starts empty because Filter calls Trim on it.
            _filteredUploads = _uploads = uploads;
            _lastFilter = "";
            _recyclerView = recyclerView;
        }

        /// <summary>
        /// Entering or leaving select mode changes every row's checkbox and state icon, so all rows
        /// are rebound.
        /// </summary>
        public void UpdateSelectMode()
        {
            bool selectMode = _selectAllModeEnabled = IsAnyUploadSelected;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns the live list, not a copy; changes made through it are not reflected in the
        /// visible list until Filter runs.
        /// </summary>
        public List<Code.Classes.Entities.Upload> GetUploads()
        {
            return _uploads;
        }

        public void AddUpload(Code.Classes.Entities.Upload item)
        {
            _uploads.Add(item);

            Filter(_lastFilter);
        }

        /// <summary>
        /// Filtering again drops the upload from the visible list; select mode is recomputed in
        /// case it was the last selected one.
        /// </summary>
        public void RemoveUpload(Code.Classes.Entities.Upload item)
        {
            _uploads.Remove(item);

            Filter(_lastFilter);
            UpdateSelectMode();
        }

        public void SetUploads(List<Code.Classes.Entities.Upload> uploads, bool resetSelectedStatus = true)
        {
            if (resetSelectedStatus)
            {
                foreach (var upload in uploads)
                {
                    upload.IsSelected = false;
                }
            }

            // Request ids of previously selected uploads. Incoming uploads with the same id get
            // IsSelected set to the current select mode, so with the default resetSelectedStatus
            // of true only those matches can end up selected, and only while select mode is on.
            var selectedUploads = _uploads.Where(i => i.IsSelected).Select(i => i.RequestId).ToArray();

            if (selectedUploads.Any())
            {
                var selectedUploadsNew = uploads.Where(i => selectedUploads.Contains(i.RequestId));
                foreach (var upload in selectedUploadsNew)
                {
                    upload.IsSelected = _selectAllModeEnabled;
                }
            }

            // Sorting into a new list happens before Clear for the same reason as the copy below.
            var newUploads = uploads.ToList();
            _uploads.Clear();
            // Copying first matters when uploads is the same list as _uploads: Clear would then
            // also empty the source before AddRange.
            _uploads.AddRange(newUploads);

            Filter(_lastFilter);
            UpdateSelectMode();
        }
        /// <summary>
        /// With no filter _filteredUploads is the same list as _uploads, so the second Clear then
        /// has nothing left to remove.
        /// </summary>
        public void ClearUploads()
        {
            _uploads.Clear();
            _filteredUploads.Clear();
            NotifyDataSetChanged();
            UpdateSelectMode();
        }

        /// <summary>
        /// Marks every visible upload and refreshes those rows; _selectAllModeEnabled stays as it
        /// was until UpdateSelectMode runs.
        /// </summary>
        public void SelectAllUploads()
        {
            for (int i = 0; i < _filteredUploads.Count; i++)
            {
                var item = _filteredUploads[i];
                if (!item.IsSelected)
                {
                    item.IsSelected = true;
                    NotifyItemChanged(i);
                }
            }
        }

        public void DeselectAllUploads()
        {
            for (int i = 0; i < _filteredUploads.Count; i++)
            {
                var item = _filteredUploads[i];
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                    NotifyItemChanged(i);
                }
            }

            UpdateSelectMode();
        }

        /// <summary>
        /// Finds the first upload with a matching RequestId in the full list, clears its flag and
        /// refreshes its row only if it is currently visible. An absent or already clear upload
        /// changes nothing.
        /// </summary>
        public void DeselectUpload(Upload UploadToSelect)
        {
            foreach (var upload in _uploads)
            {
                if (upload.RequestId == UploadToSelect.RequestId)
                {
                    if (!upload.IsSelected)
                        return;

                    upload.IsSelected = false;

                    for (int i = 0; i < _filteredUploads.Count; i++)
                    {
                        Upload upl = _filteredUploads[i];
                        if (upl.RequestId == UploadToSelect.RequestId)
                        {
                            NotifyItemChanged(i);
                            return;
                        }
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Same search as the deselect overload, setting the flag instead.
        /// </summary>
        public void SelectUpload(Upload UploadToSelect)
        {
            foreach (var upload in _uploads)
            {
                if (upload.RequestId == UploadToSelect.RequestId)
                {
                    if (upload.IsSelected)
                        return;

                    upload.IsSelected = true;

                    for (int i = 0; i < _filteredUploads.Count; i++)
                    {
                        Upload upl = _filteredUploads[i];
                        if (upl.RequestId == UploadToSelect.RequestId)
                        {
                            NotifyItemChanged(i);
                            return;
                        }
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Index is a position in _filteredUploads; any exception, such as an out-of-range index,
        /// is swallowed and nothing changes.
        /// </summary>
        public void DeselectUpload(int index)
        {
            try
            {
                var upload = _filteredUploads[index];
                if (!upload.IsSelected)
                {
                    return;
                }

                upload.IsSelected = false;
                NotifyItemChanged(index);
            }
            catch { }
        }

        public void SelectUpload(int index)
        {
            try
            {
                var upload = _filteredUploads[index];
                if (upload.IsSelected)
                {
                    return;
                }

                upload.IsSelected = true;
                NotifyItemChanged(index);
            }
            catch { }
        }

        public override long GetItemId(int position)
        {
            return _filteredUploads[position].RequestId;
        }

        /// <summary>
        /// text must not be null. Both sides are lower-cased, so " MKV " becomes "mkv" and matches
        /// "Clip.mkv". Blank text makes the visible list the full list itself, and every call
        /// rebinds all rows.
        /// </summary>
        public void Filter(string text)
        {
            _lastFilter = text = text.Trim().ToLower();
            _filteredUploads = string.IsNullOrWhiteSpace(text) ? _uploads : _uploads.Where(i => i.FileName.ToLower().Contains(text)).ToList();

            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The upload is fetched before the type check, so the position must be valid even for
            // another holder type.
            UploadItemView uploadItemView = holder as UploadItemView;
            Code.Classes.Entities.Upload upload = _filteredUploads[position];

            if (uploadItemView == null)
            {
                return;
            }

            uploadItemView.SetUpload(upload);

            // These override what SetUpload chose: in select mode every row shows its checkbox and
            // hides the state icon; otherwise the state icon keeps SetUpload's setting.
            uploadItemView.SelectUpload.Visibility = _selectAllModeEnabled ? ViewStates.Visible : ViewStates.Gone;
            uploadItemView.UploadState.Visibility = _selectAllModeEnabled ? ViewStates.Gone : uploadItemView.UploadState.Visibility;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because the RecyclerView adds the row itself; parent is still
            // passed so the layout parameters resolve.
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.LayoutUploadItem, parent, false);
            var uploadItemView = new UploadItemView(view);

            uploadItemView.OnItemClick += UploadItem_OnItemClick;
            uploadItemView.OnItemSelected += UploadItem_OnItemSelected;
            uploadItemView.OnItemLongPressed += UploadItem_OnItemLongPressed;
            uploadItemView.OnGoToFileClicked += UploadItem_OnGoToFileClicked;

            return uploadItemView;
        }

        private void UploadItem_OnGoToFileClicked(object sender, int i)
        {
            OnGoToFileClicked?.Invoke(sender, i);
        }

        /// <summary>
        /// Select mode is recomputed after listeners run, so a selection they make on long press
        /// shows checkboxes on every row.
        /// </summary>
        private void UploadItem_OnItemLongPressed(object sender, int e)
        {
            OnItemLongPressed?.Invoke(sender, e);
            UpdateSelectMode();
        }

        private void UploadItem_OnItemSelected(object sender, int e)
        {
            OnItemSelected?.Invoke(sender, e);
        }

        private void UploadItem_OnItemClick(object sender, int e)
        {
            OnItemClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Counts visible rows only; AllItemCount ignores the filter.
        /// </summary>
        public override int ItemCount => _filteredUploads.Count;

        public int AllItemCount => _uploads.Count;
    }
}
