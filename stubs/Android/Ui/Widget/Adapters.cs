// Stand-in for the list adapters of Android.Widget (Mono.Android): IAdapter, BaseAdapter and ArrayAdapter.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Supplies the items of a list and a view for each.
    /// </summary>
    public interface IAdapter : IJavaObject
    {
        /// <summary>Number of items.</summary>
        int Count { get; }

        /// <summary>Returns the view of the item at the position, reusing convertView when given.</summary>
        View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>
    /// An adapter for a list view.
    /// </summary>
    public interface IListAdapter : IAdapter
    {
    }

    /// <summary>
    /// An adapter for a spinner.
    /// </summary>
    public interface ISpinnerAdapter : IAdapter
    {
    }

    /// <summary>
    /// Common base of list and spinner adapters.
    /// </summary>
    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        /// <summary>Creates the adapter.</summary>
        protected BaseAdapter()
        {
        }

        /// <summary>Number of items.</summary>
        public abstract int Count { get; }

        /// <summary>Returns the row id of the item at the position.</summary>
        public abstract long GetItemId(int position);

        /// <summary>Returns the view of the item at the position.</summary>
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>Returns the view of the item at the position in a drop-down.</summary>
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return GetView(position, convertView, parent);
        }

        /// <summary>Raised by NotifyDataSetChanged; the adapter views showing the adapter build their children again.</summary>
        internal event System.EventHandler DataSetChanged;

        /// <summary>Tells the views showing the adapter that the data changed.</summary>
        public void NotifyDataSetChanged()
        {
            DataSetChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// An adapter with typed items.
    /// </summary>
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        /// <summary>Creates the adapter.</summary>
        protected BaseAdapter()
        {
        }

        /// <summary>Returns the item at the position.</summary>
        public abstract T this[int position] { get; }
    }

    /// <summary>
    /// An adapter over an array, showing each item's text in a TextView of a row layout.
    /// </summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly int _textViewResourceId;
        private readonly List<object> _items;

        /// <summary>Creates the adapter over the items.</summary>
        protected ArrayAdapter(Context context, int resource, int textViewResourceId, IEnumerable<object> objects)
        {
            _context = context;
            _resource = resource;
            _textViewResourceId = textViewResourceId;
            _items = new List<object>(objects ?? new object[0]);
        }

        /// <inheritdoc/>
        public override int Count => _items.Count;

        /// <inheritdoc/>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>Inflates the row layout (or reuses convertView) and puts the item's text in its text view.</summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false);
            var text = _textViewResourceId == 0 ? view as TextView : view.FindViewById<TextView>(_textViewResourceId);

            if (text == null)
            {
                throw new System.InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            }

            text.Text = _items[position]?.ToString();
            return view;
        }
    }

    /// <summary>
    /// An adapter over an array of typed items.
    /// </summary>
    public class ArrayAdapter<T> : ArrayAdapter
    {
        /// <summary>Creates the adapter over the items.</summary>
        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects)
            : base(context, resource, textViewResourceId, objects?.Cast<object>())
        {
        }
    }
}
