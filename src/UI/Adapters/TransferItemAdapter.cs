/*
 * Feeds a RecyclerView with transfers, keeping the full list plus a filtered view of it;
 * positions, ids and ItemCount all refer to the filtered view. Filtering matches names
 * case-insensitively against a trimmed, lowercased text, which is stored and reapplied whenever
 * transfers are added, removed or replaced. Selection lives on each Transfer's IsSelected flag.
 * Select mode is on whenever any transfer is selected, and while it is on every row shows its
 * select control and hides its state icon. Each view holder's events are forwarded through the
 * adapter's own events, and selection and long-press events also recompute select mode.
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
    internal class TransferItemAdapter : RecyclerView.Adapter
    {
        private readonly Activity _context;
        private readonly List<Transfer> _transfers;
        /// <summary>
        /// Refers to the _transfers list itself when no filter is set, and to a separate list
        /// otherwise. Changes to _transfers show up here directly only in the first case.
        /// </summary>
        private List<Transfer> _filteredTransfers;
        private string _lastFilter;
        /// <summary>
        /// True while any transfer is selected. It drives the select-control visibility in
        /// OnBindViewHolder and decides whether restored selections stay set in SetTransfers.
        /// </summary>
        private bool _selectAllModeEnabled = false;

        public int SelectedTransferCount
        {
            get
            {
                return _transfers.Count(i => i.IsSelected);
            }
        }

        public bool IsAnyTransferSelected
        {
            get
            {
                return _transfers.Any(i => i.IsSelected);
            }
        }
        
        public List<Transfer> SelectedTransfers => _transfers.Where(i => i.IsSelected).ToList();

        private RecyclerView _recyclerView;

        public event EventHandler<int> OnItemClick;
        public event EventHandler<int> OnItemSelected;
        public event EventHandler<int> OnItemLongPressed;
        public event EventHandler<int> OnGoToFileClicked;

        public TransferItemAdapter(Activity context, RecyclerView recyclerView, List<Transfer> transfers)
        {
            _context = context;
            _filteredTransfers = _transfers = transfers;
            _lastFilter = "";
            _recyclerView = recyclerView;

            // Stable ids let the RecyclerView match rows to transfers across NotifyDataSetChanged;
            // GetItemId supplies them from each Transfer's Id, mapping a null Id to 0.
            HasStableIds = true;
        }

        public override long GetItemId(int position)
        {
            return _filteredTransfers[position].Id.GetValueOrDefault();
        }

        public List<Transfer> GetTransfers()
        {
            return _transfers;
        }

        /// <summary>
        /// Reapplying the stored filter rebuilds _filteredTransfers and notifies, so the new item
        /// appears only if its name matches.
        /// </summary>
        public void AddTransfer(Transfer item)
        {
            _transfers.Add(item);
            Filter(_lastFilter);
        }

        /// <summary>
        /// Filters without notifying because UpdateSelectMode notifies anyway; select mode turns
        /// off if the removed transfer was the last selected one.
        /// </summary>
        public void RemoveTransfer(Transfer item)
        {
            _transfers.Remove(item);
            Filter(_lastFilter, false);
            UpdateSelectMode();
        }

        public void UpdateSelectMode(bool shouldUpdateUi = true)
        {
            bool anyTransfersSelected = IsAnyTransferSelected;
            _selectAllModeEnabled = anyTransfersSelected;

            if (shouldUpdateUi)
            {
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Replaces the contents of the existing list rather than the reference, so callers holding
        /// GetTransfers see the new items. With resetSelectedStatus, incoming flags are cleared
        /// first. Ids selected in the old list are then set on matching new transfers, selected
        /// only while select mode is on. Example: if old transfer 7 was selected in select mode and
        /// the new list holds another 7, that one comes back selected.
        /// </summary>
        public void SetTransfers(List<Transfer> transfers, bool resetSelectedStatus = true)
        {
            if (resetSelectedStatus)
            {
                foreach (var transfer in transfers)
                {
                    transfer.IsSelected = false;
                }
            }

            var selectedTransfers = _transfers.Where(i => i.IsSelected).Select(i => i.Id).ToArray();
            if (selectedTransfers.Any())
            {
                var toBeSelected = transfers.Where(i => selectedTransfers.Contains(i.Id));
                foreach (var transfer in toBeSelected)
                {
                    transfer.IsSelected = _selectAllModeEnabled;
                }
            }
            
            _transfers.Clear();
            _transfers.AddRange(transfers);
            Filter(_lastFilter, false);
            UpdateSelectMode();
        }

        /// <summary>
        /// Clearing both lists matters when a filter is set, because _filteredTransfers is then a
        /// separate list.
        /// </summary>
        public void ClearTransfers()
        {
            _transfers.Clear();
            _filteredTransfers.Clear();
            NotifyDataSetChanged();
            UpdateSelectMode();
        }

        /// <summary>
        /// Acts only on transfers visible under the current filter and refreshes each changed row
        /// individually.
        /// </summary>
        public void SelectAllTransfers()
        {
            for (int i = 0; i < _filteredTransfers.Count; i++)
            {
                var item = _filteredTransfers[i];
                if (item.IsSelected) continue;
                item.IsSelected = true;
                NotifyItemChanged(i);
            }
        }

        public void DeselectAllTransfers()
        {
            for (int i = 0; i < _filteredTransfers.Count; i++)
            {
                var item = _filteredTransfers[i];
                if (!item.IsSelected) continue;
                item.IsSelected = false;
                NotifyItemChanged(i);
            }
            UpdateSelectMode();
        }

        /// <summary>
        /// Finds the transfer by Id in the full list, even if the filter hides it. The row is
        /// refreshed only when visible under the current filter, and nothing happens if the
        /// transfer is already deselected or absent.
        /// </summary>
        public void DeselectTransfer(Transfer transferToSelect)
        {
            foreach (var item in _transfers)
            {
                if (item.Id != transferToSelect.Id) continue;
                if (!item.IsSelected) return;

                item.IsSelected = false;
                for (var i = 0; i < _filteredTransfers.Count; i++)
                {
                    var filteredTransfer = _filteredTransfers[i];
                    if (filteredTransfer.Id != transferToSelect.Id) continue;
                    NotifyItemChanged(i);
                    return;
                }
                return;
            }
        }

        /// <summary>
        /// Same lookup as the Transfer overload of DeselectTransfer, but sets the flag; a transfer
        /// that is already selected is left without a refresh.
        /// </summary>
        public void SelectTransfer(Transfer transferToSelect)
        {
            foreach (var item in _transfers)
            {
                if (item.Id != transferToSelect.Id) continue;
                if (item.IsSelected) return;

                item.IsSelected = true;
                for (var i = 0; i < _filteredTransfers.Count; i++)
                {
                    var filteredTransfer = _filteredTransfers[i];
                    if (filteredTransfer.Id != transferToSelect.Id) continue;
                    NotifyItemChanged(i);
                    return;
                }
                return;
            }
        }
        /// <summary>
        /// The index is a position in the filtered list. Any exception, such as an out-of-range
        /// index, is swallowed, so the call then does nothing.
        /// </summary>
        public void DeselectTransfer(int index)
        {
            try
            {
                var transfer = _filteredTransfers[index];
                if (!transfer.IsSelected) return;

                transfer.IsSelected = false;
                NotifyItemChanged(index);
            }
            catch { }
        }

        public void SelectTransfer(int index)
        {
            try
            {
                var transfer = _filteredTransfers[index];
                if (transfer.IsSelected) return;

                transfer.IsSelected = true;
                NotifyItemChanged(index);
            }
            catch { }
        }

        /// <summary>
        /// Normalizes and stores the filter first, so later calls reapply the same text. Example: "
        /// Report " becomes "report" and matches a transfer named "Monthly_REPORT.pdf". Pass update
        /// false when the caller notifies afterwards itself.
        /// </summary>
        public void Filter(string text, bool update = true)
        {
            text = (_lastFilter = text.Trim().ToLower());

            _filteredTransfers =
                string.IsNullOrWhiteSpace(text)
                    ? _transfers
                    : _transfers.Where(i => i.Name.ToLower().Contains(text)).ToList();

            if (update)
            {
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// The position indexes the filtered list, matching ItemCount.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = holder as TransferItemView;
            var transfer = _filteredTransfers[position];

            if (item == null) return;
            item.SetTransfer(transfer);

            // We need to refresh the state of selected transfers on the UI in Select mode.
            item.SelectTransfer.Visibility = _selectAllModeEnabled ? ViewStates.Visible : ViewStates.Gone;

            // Hides the play/pause progress icon when in Select mode.
            item.TransferState.Visibility = _selectAllModeEnabled ? ViewStates.Gone : item.TransferState.Visibility;
        }

        /// <summary>
        /// Holder events are wired once here, when the holder is created rather than on each bind,
        /// so recycled holders gain no extra subscriptions.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.TransferListItem, parent, false);

            var vh = new TransferItemView(itemView);
            vh.OnItemClick += TransferItem_OnItemClick;
            vh.OnItemSelected += TransferItem_OnItemSelected;
            vh.OnItemLongPressed += TransferItem_OnItemLongPressed;
            vh.OnGoToFileClicked += TransferItemOnOnGoToFileClicked;

            return vh;
        }

        private void TransferItemOnOnGoToFileClicked(object sender, int i)
        {
            OnGoToFileClicked?.Invoke(sender, i);
        }

        /// <summary>
        /// Forwards first so the listener can change selection, then recomputes select mode and
        /// rebinds all rows.
        /// </summary>
        private void TransferItem_OnItemLongPressed(object sender, int e)
        {
            OnItemLongPressed?.Invoke(sender, e);
            UpdateSelectMode();
        }

        private void TransferItem_OnItemSelected(object sender, int e)
        {
            OnItemSelected?.Invoke(sender, e);
            UpdateSelectMode();
        }

        private void TransferItem_OnItemClick(object sender, int e)
        {
            OnItemClick?.Invoke(sender, e);
        }

        /// <summary>
        /// ItemCount follows the filter; AllItemCount counts every transfer.
        /// </summary>
        public override int ItemCount => _filteredTransfers.Count;
        public int AllItemCount => _transfers.Count;
    }
}
