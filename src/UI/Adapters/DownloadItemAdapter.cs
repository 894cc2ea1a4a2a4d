/*
 * Binds a list of DownloadProgress entries to a RecyclerView through the generic item adapter
 * base, adding text filtering, multi-selection and merging of fresh download data. Items holds
 * every entry and FilteredItems holds the visible subset. Filtering diffs the old visible list
 * against the new one with DownloadItemDifferenceCallback, so only changed rows are redrawn.
 * Selection is each item's IsSelected flag, and while any item is selected every bound row shows
 * its checkbox. SetItems, RemoveItem and the select-all calls end in UpdateSelectMode, which
 * records whether select mode is on and rebinds all rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Support.V7.App;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    public class DownloadItemAdapter : GenericItemAdapter<DownloadProgress, DownloadItemViewHolder>
    {
        /// <summary>
        /// Select mode as of the last UpdateSelectMode call; SetItems reads it to decide whether
        /// carried-over items stay selected.
        /// </summary>
        private bool _selectAllModeEnabled;

        public delegate void RegularItemEventHandler(DownloadItemAdapter adapter, DownloadProgress item, int index);

        public event RegularItemEventHandler OnItemClick;
        public event RegularItemEventHandler OnItemSelected;
        public event RegularItemEventHandler OnItemLongPressed;
        public event RegularItemEventHandler OnItemAction;

        public bool IsAnyItemSelected => Items.Any(i => i.IsSelected);
        public int SelectedItemCount => Items.Count(i => i.IsSelected);
        public DownloadProgress[] SelectedItems => Items.Where(i => i.IsSelected).ToArray();
        public DownloadItemAdapter(AppCompatActivity context, RecyclerView recyclerView, int itemLayoutResourceId, List<DownloadProgress> items) : base(context, recyclerView, itemLayoutResourceId, items)
        {

        }

        /// <summary>
        /// Each new holder's events are re-raised as the adapter's events with the adapter as
        /// sender, so listeners subscribe once on the adapter instead of once per row.
        /// </summary>
        protected override void OnViewHolderCreated(DownloadItemViewHolder viewHolder)
        {
            viewHolder.OnItemClick += (sender, item, i) => OnItemClick?.Invoke(this, item, i);
            viewHolder.OnItemSelected += (sender, item, i) => OnItemSelected?.Invoke(this, item, i);
            viewHolder.OnItemLongPressed += (sender, item, i) => OnItemLongPressed?.Invoke(this, item, i);
            viewHolder.OnItemAction += (sender, item, i) => OnItemAction?.Invoke(this, item, i);
        }

        protected override void UpdateItem(DownloadProgress existingItem, DownloadProgress newItem)
        {
            existingItem.Update(newItem);
        }

        /// <summary>
        /// Expects text already trimmed and lower-cased by Filter; only the file name is lowered
        /// here, so "mkv" matches "Show.MKV". Blank text returns Items itself rather than a copy,
        /// so FilteredItems then shares one list with Items.
        /// </summary>
        protected override List<DownloadProgress> OnFilterTextChanged(string text)
        {
            var returnValues = string.IsNullOrWhiteSpace(text) ? Items : Items.Where(i => i.Details.FileName.ToLower().Contains(text)).ToList();
            return returnValues;
        }

        public override void Filter(string text, bool update = true)
        {
            text = text ?? "";

            // Stored normalised so SetItems can re-apply the same filter after replacing the
            // items.
            LastFilter = text = text.Trim().ToLower();

            var oldList = FilteredItems;
            var newList = OnFilterTextChanged(text);

            // The diff is computed before FilteredItems is swapped, while the adapter still
            // reports the old list; DispatchUpdatesTo then sends row-level notifications for the
            // new one.
            var filterDiff = new DownloadItemDifferenceCallback(oldList, newList);
            var diff = DiffUtil.CalculateDiff(filterDiff);

            FilteredItems = newList;
            diff.DispatchUpdatesTo(this);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            // Checkbox visibility depends on whether any item in Items is selected, not on this
            // row, so a change in that state needs every row rebound.
            if (holder is DownloadItemViewHolder downloadItemView)
            {
                downloadItemView.ChangeCheckboxVisibility(IsAnyItemSelected);
            }
        }

        public void UpdateSelectMode()
        {
            bool selectMode = _selectAllModeEnabled = IsAnyItemSelected;
            NotifyDataSetChanged();
        }

        public void Update(DownloadProgress downloadDetails)
        {
            // An entry with an equal GetHashCode is updated in place, which keeps its object and
            // its IsSelected flag; with no match the entry is appended.
            var existingDownload = Items.Find(existing => existing.GetHashCode() == downloadDetails.GetHashCode());

            if (existingDownload != null)
            {
                existingDownload.Update(downloadDetails);
            } 
            else
            {
                Items.Add(downloadDetails);
            }

            Update();
        }

        public override void SetItems(List<DownloadProgress> items)
        {
            SetItems(items, false);
        }

        public void SetItems(List<DownloadProgress> items, bool resetSelectedStatus)
        {
            if (resetSelectedStatus)
            {
                foreach (var item in items)
                {
                    item.IsSelected = false;
                }
            }

            // Hash codes of previously selected items. New items with a matching hash get
            // IsSelected set to the current select mode, e.g. old A selected, select mode on, new
            // A' with A's hash code: A' ends up selected even if resetSelectedStatus cleared it
            // above.
            var selectedItems = Items.Where(i => i.IsSelected).Select(i => i.GetHashCode()).ToArray();

            if (selectedItems.Any())
            {
                var selectedItemsNew = items.Where(i => selectedItems.Contains(i.GetHashCode()));
                foreach (var item in selectedItemsNew)
                {
                    item.IsSelected = _selectAllModeEnabled;
                }
            }


            // Newest entries first, ordered by AddedTime; sorted before the Clear call, so passing
            // the same list as Items keeps its contents.
            var newItems = items.OrderByDescending(i => i.Details.AddedTime).ToList();
            Items.Clear();
            Items.AddRange(newItems);
            // Re-applying the stored filter rebuilds FilteredItems from the new Items;
            // UpdateSelectMode then recomputes select mode and rebinds.
            Filter(LastFilter);

            UpdateSelectMode();
        }

        /// <summary>
        /// Index is a position in FilteredItems; any exception, such as an out-of-range index, is
        /// swallowed and nothing changes.
        /// </summary>
        public void DeselectItem(int index)
        {
            try
            {
                var wasAnyItemSelected = IsAnyItemSelected;
                var item = FilteredItems[index];
                if (!item.IsSelected)
                {
                    return;
                }

                item.IsSelected = false;
                // Clearing the last selection hides the checkboxes on all rows, so that case
                // rebinds everything; otherwise only this row is refreshed.
                if (wasAnyItemSelected != IsAnyItemSelected)
                {
                    base.NotifyDataSetChanged();
                }
                else
                {
                    NotifyItemChanged(index);
                }
            }
            catch { }
        }

        public void SelectItem(int index)
        {
            try
            {
                var wasAnyItemSelected = IsAnyItemSelected;
                var item = FilteredItems[index];
                if (item.IsSelected)
                {
                    return;
                }

                item.IsSelected = true;
                // The first selection shows checkboxes on every row, hence the full rebind.
                // _selectAllModeEnabled is not changed here.
                if (wasAnyItemSelected != IsAnyItemSelected)
                {
                    base.NotifyDataSetChanged();
                } 
                else
                {
                    NotifyItemChanged(index);
                }
            }
            catch { }
        }

        public void SelectAllItems()
        {
            // Only FilteredItems is walked, so hidden items keep their state. Changed rows are
            // notified one by one before UpdateSelectMode rebinds all rows.
            for (int i = 0; i < FilteredItems.Count; i++)
            {
                var item = FilteredItems[i];
                if (!item.IsSelected)
                {
                    item.IsSelected = true;
                    NotifyItemChanged(i);
                }
            }

            UpdateSelectMode();

        }

        public void DeselectAllItems()
        {
            for (int i = 0; i < FilteredItems.Count; i++)
            {
                var item = FilteredItems[i];
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                    NotifyItemChanged(i);
                }
            }

            UpdateSelectMode();

        }

        /// <summary>
        /// Select mode is recomputed so it switches off when the removed item was the only selected
        /// one.
        /// </summary>
        public override void RemoveItem(DownloadProgress item)
        {
            base.RemoveItem(item);
            UpdateSelectMode();
        }
    }

    /// <summary>
    /// Treats two entries as both the same item and unchanged when their GetHashCode values match.
    /// Two nulls count as equal; a null on one side does not.
    /// </summary>
    public class DownloadItemDifferenceCallback : DiffUtil.Callback
    {
        private readonly List<DownloadProgress> _oldList;
        private readonly List<DownloadProgress> _newList;

        public DownloadItemDifferenceCallback(List<DownloadProgress> oldList, List<DownloadProgress> newList)
        {
            _oldList = oldList;
            _newList = newList;
        }

        public override bool AreContentsTheSame(int oldItemPosition, int newItemPosition)
        {
            return _oldList[oldItemPosition]?.GetHashCode() == _newList[newItemPosition]?.GetHashCode();
        }

        public override bool AreItemsTheSame(int oldItemPosition, int newItemPosition)
        {
            return _oldList[oldItemPosition]?.GetHashCode() == _newList[newItemPosition]?.GetHashCode();
        }

        public override int NewListSize => _newList.Count;
        public override int OldListSize => _oldList.Count;
    }

}
