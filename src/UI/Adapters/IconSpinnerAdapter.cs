/*
 * Supplies a spinner of sort options, each shown as an icon string followed by a glyph for its
 * current sort order, and tracks per item whether it sorts ascending or descending. The adapter
 * subscribes to the spinner's OnOptionSelected event in its constructor. Picking the same option
 * again flips that option's order, while picking another resets all other options to Descending.
 * The item type can save its id and order under a preference key prefix and read them back, and
 * SelectItem applies such a recovered choice to the adapter's list.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    public class SpinnerSortOptionItem : ICloneable
    {
        public string IconString
        {
            get; internal set;
        }

        public string IconLabel
        {
            get; internal set;
        }

        public int ItemIdentifier
        {
            get; internal set;
        }

        public SortOrder SelectedSortOrder
        {
            get; internal set;
        }

        public bool IsAscending
        {
            get { return SelectedSortOrder == SortOrder.Ascending; }
        }

        /// <summary>
        /// New items default to Descending unless an order is passed.
        /// </summary>
        public SpinnerSortOptionItem(string iconString, string iconLabel, int itemIdentifier, SortOrder selectedSortOrder = SortOrder.Descending)
        {
            IconString = iconString;
            IconLabel = iconLabel;
            ItemIdentifier = itemIdentifier;
            SelectedSortOrder = selectedSortOrder;
        }

        public enum SortOrder
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// Writes two integers under the prefix: prefix "Files" gives keys "Files.ItemId" and
        /// "Files.SortOrder". The enum is stored as its numeric value, 0 for Ascending and 1 for
        /// Descending.
        /// </summary>
        public void SaveInPreferences(string preferencePrefix)
        {
            Utilities.Utilities.SetIntegerInPreferences(preferencePrefix + ".ItemId", ItemIdentifier);
            Utilities.Utilities.SetIntegerInPreferences(preferencePrefix + ".SortOrder", (int)SelectedSortOrder);
        }

        public void SetSortOrder(SortOrder sortOrder)
        {
            SelectedSortOrder = sortOrder;
        }

        /// <summary>
        /// Reads back what SaveInPreferences wrote. If either stored value reads as -1, it returns
        /// false and leaves the out values at -1 and Descending. Otherwise both values are narrowed
        /// to int and the order is cast back to the enum, so a stored 0 becomes Ascending.
        /// </summary>
        public static bool RecoverFromPreferences(string preferencePrefix, out int sortItemId, out SortOrder sortOrder)
        {
            const string sortTypeStringPrefId = ".ItemId";
            const string sortOrderIntPrefId = ".SortOrder";

            long sortItemIdCandidate = Utilities.Utilities.GetIntegerFromPreferences(preferencePrefix + sortTypeStringPrefId);
            long sortOrderCandidate = Utilities.Utilities.GetIntegerFromPreferences(preferencePrefix + sortOrderIntPrefId);
            sortItemId = -1;
            sortOrder = SortOrder.Descending;

            if (sortItemIdCandidate == -1 || sortOrderCandidate == -1)
            {
                return false;
            }

            sortItemId = (int) sortItemIdCandidate;
            sortOrder = (SortOrder) (int)sortOrderCandidate;

            return true;
        }

        /// <summary>
        /// Copies all four values into a new item, so changing the copy's order leaves this item
        /// untouched.
        /// </summary>
        public object Clone()
        {
            return new SpinnerSortOptionItem(IconString, IconLabel, ItemIdentifier, SelectedSortOrder);
        }
    }
    
    public class IconSpinnerAdapter : BaseAdapter<SpinnerSortOptionItem>
    {
        private readonly List<SpinnerSortOptionItem> _items;
        private readonly LayoutInflater _inflator;
        private readonly ReselectableSpinner _spinner;
        /// <summary>
        /// Index of the last option picked; a pick equal to it counts as a re-click and flips that
        /// option's order.
        /// </summary>
        private int _lastIndex;
        private readonly Context _context;

        public override int Count => _items.Count;
        public override SpinnerSortOptionItem this[int position] => _items[position];

        public IconSpinnerAdapter(ReselectableSpinner spinner, List<SpinnerSortOptionItem> items)
        {
            _items = items;
            _spinner = spinner;
            // Keeps the spinner's context for later string lookups and creates the inflater from
            // it.
            _inflator = LayoutInflater.FromContext(_context = spinner.Context);
            _lastIndex = 0;
            // No index equals -1, so this sets every item to Descending, overwriting any order the
            // caller passed in.
            ResetEveryOther(-1);
            // Because the constructor already subscribes, ConnectSpinnerEvents should only follow
            // DisconnectSpinnerEvents. A second subscription would run the handler twice per pick
            // and flip the order back to where it started.
            _spinner.OnOptionSelected += Spinner_OnOptionSelected;
        }

        /// <summary>
        /// Matches by ItemIdentifier rather than by reference, so a clone or a freshly built item
        /// with a recovered id works, and an unknown id is ignored. The match takes the given
        /// order, every other item returns to Descending, and the match becomes _lastIndex so the
        /// next pick of it flips that order.
        /// </summary>
        public void SelectItem(SpinnerSortOptionItem item)
        {
            int index = _items.FindIndex(i => i.ItemIdentifier == item.ItemIdentifier);
            if (index == -1)
            {
                return;
            }
            ResetEveryOther(index);
            _items[index].SelectedSortOrder = item.SelectedSortOrder;
            _lastIndex = index;
            NotifyDataSetChanged();
        }

        private void ResetEveryOther(int position)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (i != position)
                {
                    _items[i].SelectedSortOrder = SpinnerSortOptionItem.SortOrder.Descending;
                }
            }
        }

        /// <summary>
        /// Trace with _lastIndex 0: picking 0 flips item 0 from Descending to Ascending. Picking 1
        /// next resets item 0 to Descending, leaves item 1 as it was, and moves _lastIndex to 1.
        /// ResetEveryOther skips the picked position, so that item's order survives until it is
        /// flipped.
        /// </summary>
        private void Spinner_OnOptionSelected(object sender, int position)
        {
            if (_lastIndex == -1)
            {
                _lastIndex = position;
            }
            ResetEveryOther(position);

            // Instead of inverting the sort order every time, I want to invert it only when the current selection is equal to the new selection, 
            // That means that the user is trying to reclick the option again inverting the order.
            if (_lastIndex == position)
            {
                // This is the second time the user selected the same option, I'm going to invert the sort order.
                _items[position].SelectedSortOrder = GetOpposite(_items[position].SelectedSortOrder);
            }
            else
            {
                // The user wants to sort a different option.
                // We don't need to do anything for now since the spinner defaults to the Descending option when opening.
                _lastIndex = position;
            }

            NotifyDataSetChanged();
        }

        public override long GetItemId(int position)
        {
            return _items[position].ItemIdentifier;
        }

        /// <summary>
        /// Any value outside the two members falls back to Descending.
        /// </summary>
        private SpinnerSortOptionItem.SortOrder GetOpposite(SpinnerSortOptionItem.SortOrder order)
        {
            switch (order)
            {
                case SpinnerSortOptionItem.SortOrder.Ascending:
                    return SpinnerSortOptionItem.SortOrder.Descending;
                case SpinnerSortOptionItem.SortOrder.Descending:
                    return SpinnerSortOptionItem.SortOrder.Ascending;
                default:
                    return SpinnerSortOptionItem.SortOrder.Descending;
            }
        }

        /// <summary>
        /// Returns a string resource id, not an image, whose text is appended after the item's icon
        /// string. Any value outside the two members uses the same resource as Descending.
        /// </summary>
        private int GetSortTypeImageResource(SpinnerSortOptionItem.SortOrder order)
        {
            switch (order)
            {
                case SpinnerSortOptionItem.SortOrder.Ascending:
                    return Resource.String.icon_Descending;
                case SpinnerSortOptionItem.SortOrder.Descending:
                    return Resource.String.icon_Ascending;
                default:
                    return Resource.String.icon_Ascending;
            }
        }

        public SpinnerSortOptionItem GetSpinnerSortOption(int position)
        {
            return _items[position];
        }

        /// <summary>
        /// Removes the handler subscribed in the constructor; pair each call with one
        /// ConnectSpinnerEvents so the handler stays attached at most once.
        /// </summary>
        public void DisconnectSpinnerEvents()
        {
            _spinner.OnOptionSelected -= Spinner_OnOptionSelected;
        }

        public void ConnectSpinnerEvents()
        {
            _spinner.OnOptionSelected += Spinner_OnOptionSelected;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Both views inflate the same layout, so a recycled row may carry the other view's
            // label state; visibility and text are therefore set on every call.
            convertView = convertView ?? _inflator.Inflate(Resource.Layout.OrderSpinnerOption, null);
            var iconText = convertView.FindViewById<TextView>(Resource.Id.OrderOption);
            var labelText = convertView.FindViewById<TextView>(Resource.Id.OrderOptionLabel);
            var spinnerItem = _items[position];
            Utilities.Utilities.SetTypeface(iconText, Utilities.Utilities.GetIconFontTypeface1());
            Utilities.Utilities.SetTypeface(labelText, Utilities.Utilities.GetDefaultTypeface());

            labelText.Visibility = ViewStates.Gone;

            // No label on this one since it's the spinner's active (closed) view, we just need the icon.
            iconText.Text = spinnerItem.IconString + " " + _context.GetString(GetSortTypeImageResource(_items[position].SelectedSortOrder)).Trim();
            labelText.Text = "";

            return convertView;
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            convertView = convertView ?? _inflator.Inflate(Resource.Layout.OrderSpinnerOption, null);
            var iconText = convertView.FindViewById<TextView>(Resource.Id.OrderOption);
            var labelText = convertView.FindViewById<TextView>(Resource.Id.OrderOptionLabel);
            var spinnerItem = _items[position];

            Utilities.Utilities.SetTypeface(iconText, Utilities.Utilities.GetIconFontTypeface1());
            Utilities.Utilities.SetTypeface(labelText, Utilities.Utilities.GetDefaultTypeface());

            // The opened list shows the label beside the icon and glyph.
            labelText.Visibility = ViewStates.Visible;

            // Trim strips whitespace around the resource string, so exactly one space separates
            // the icon from the order glyph.
            iconText.Text = spinnerItem.IconString + " " + _context.GetString(GetSortTypeImageResource(_items[position].SelectedSortOrder)).Trim();
            labelText.Text = spinnerItem.IconLabel;

            return convertView;
        }
    }
}
