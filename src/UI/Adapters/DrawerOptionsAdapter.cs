/*
 * Binds a list of drawer options, each a title and an icon resource id, to rows of an Android
 * list. Each row is decorated from state kept by position: an optional count badge, a disabled
 * look, and a distinct badge background for the selected option. Every setter changes that state
 * and then calls NotifyDataSetChanged, so the visible rows are rebound through GetView.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class DrawerOptionsAdapter : BaseAdapter<Tuple<string, int>>
    {
        private readonly Context _context;
        private readonly List<Tuple<string, int>> _items;
        /// <summary>
        /// Badge counts are keyed by option position, not by any id; a position with no entry shows
        /// no badge.
        /// </summary>
        private readonly Dictionary<int, int> _itemCounts;
        /// <summary>
        /// Positions drawn as disabled; DisableOption checks before adding, so no position appears
        /// twice.
        /// </summary>
        private readonly List<int> _disabledOptions;
        public int SelectedOption
        {
            get;
            internal set;
        }

        public DrawerOptionsAdapter(Context context, List<Tuple<string, int>> items)
        {
            _context = context;
            _items = items;
            _itemCounts = new Dictionary<int, int>();
            _disabledOptions = new List<int>();
            SelectedOption = 0;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override Tuple<string, int> this[int position]
        {
            get { return _items[position]; }
        }
        /// <summary>
        /// Ids are positions, so an id follows the place in the list rather than the item held
        /// there.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row keeps whatever it last showed, so every branch below sets visibility,
            // enabled state and colour explicitly instead of relying on layout defaults.
            View row = convertView ?? LayoutInflater.From(_context).Inflate(Resource.Layout.DrawerOptionRow, null, false);
            
            var icon = row.FindViewById<ImageView>(Resource.Id.OptionIcon);
            var text = row.FindViewById<TextView>(Resource.Id.OptionText);
            var countText = row.FindViewById<TextView>(Resource.Id.OptionCount);

            Tuple<string, int> option = _items[position];

            // Item2 holds the drawable resource id and Item1 the label text.
            icon.SetImageResource(option.Item2);
            text.Text = option.Item1;
            text.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Normal);
            countText.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Normal);

            if (_itemCounts.ContainsKey(position))
            {
                int itemCount = _itemCounts[position];
                // Counts of zero or below hide the badge, and larger counts are capped in text: 42
                // shows "42" and 150 shows "99+".
                if (itemCount > 0)
                {
                    countText.Visibility = ViewStates.Visible;
                    countText.Text = itemCount >= 100 ? "99+" : itemCount.ToString();
                }
                else
                {
                    countText.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                countText.Visibility = ViewStates.Gone;
            }

            if (_disabledOptions.Contains(position))
            {
                text.Enabled = false;
                text.SetTextColor(Color.Gray);
            }
            else
            {
                text.Enabled = true;
                text.SetTextColor(Color.Black); 
            }

            // The selected option's badge uses one oval drawable and every other badge uses
            // another; the badge itself is visible only when a positive count was set.
            countText.SetBackgroundResource(position == SelectedOption ? Resource.Drawable.oval_app_color : Resource.Drawable.oval_green_color);

            return row;
        }

        /// <summary>
        /// Takes a position, the same index used by the count and disabled collections.
        /// </summary>
        public void SetSelectedOption(int selectedOption)
        {
            SelectedOption = selectedOption;
            NotifyDataSetChanged();
        }

        public void DisableOption(int optionIndex)
        {
            if (!_disabledOptions.Contains(optionIndex))
            {
                _disabledOptions.Add(optionIndex);
                NotifyDataSetChanged();
            }
        }

        public void EnableOption(int optionIndex)
        {
            if (_disabledOptions.Contains(optionIndex))
            {
                _disabledOptions.Remove(optionIndex);
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Adds or overwrites the count for a position; setting 0 hides that badge again.
        /// </summary>
        public void SetOptionDetailCount(int optionIndex, int optionCount)
        {
            if (_itemCounts.ContainsKey(optionIndex))
            {
                _itemCounts[optionIndex] = optionCount;
            }
            else
            {
                _itemCounts.Add(optionIndex, optionCount);
            }
            NotifyDataSetChanged();
        }
    }
}
