// Stand-in for the adapter-backed views of Android.Widget (Mono.Android): AdapterView, ListView and Spinner.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// A view whose children come from an adapter.
    /// </summary>
    public abstract class AdapterView : ViewGroup
    {
        /// <summary>Position of no item.</summary>
        internal const int InvalidPosition = -1;

        /// <summary>Creates the view for the given context.</summary>
        protected AdapterView(Context context) : base(context)
        {
        }

        /// <summary>Creates the view for the given context with attributes from a layout.</summary>
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Creates the view for the given context with attributes and a default style.</summary>
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>Raised when an item is tapped.</summary>
        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>Position of the selected item, or -1.</summary>
        public int SelectedItemPosition { get; protected set; } = InvalidPosition;

        /// <summary>Taps the item at the position, as the user would: raises ItemClick when the view is enabled; true when someone handled it.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            var itemClick = ItemClick;

            if (!Enabled || itemClick == null)
            {
                return false;
            }

            itemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        /// <summary>A tap on an item's view (or inside it) is an item click.</summary>
        internal override bool OnChildTapped(View child)
        {
            var position = IndexOfChild(child);
            return position >= 0 ? PerformItemClick(child, position, ItemIdAt(position)) : PerformClick();
        }

        /// <summary>The row id of the item at the position.</summary>
        internal virtual long ItemIdAt(int position)
        {
            return position;
        }

        /// <summary>Data of the ItemClick event.</summary>
        public class ItemClickEventArgs : EventArgs
        {
            /// <summary>Creates the event data.</summary>
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            /// <summary>The list that was tapped.</summary>
            public AdapterView Parent { get; }

            /// <summary>The item's view.</summary>
            public View View { get; }

            /// <summary>The item's position.</summary>
            public int Position { get; }

            /// <summary>The item's row id.</summary>
            public long Id { get; }
        }
    }

    /// <summary>
    /// An adapter view with a typed adapter.
    /// </summary>
    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        /// <summary>Creates the view for the given context.</summary>
        protected AdapterView(Context context) : base(context)
        {
        }

        /// <summary>Creates the view for the given context with attributes from a layout.</summary>
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Creates the view for the given context with attributes and a default style.</summary>
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        private T _adapter;

        /// <summary>The adapter that supplies the items; setting one builds the children from it.</summary>
        public virtual T Adapter
        {
            get
            {
                return _adapter;
            }

            set
            {
                if (_adapter is BaseAdapter old)
                {
                    old.DataSetChanged -= Adapter_DataSetChanged;
                }

                _adapter = value;

                if (_adapter is BaseAdapter added)
                {
                    added.DataSetChanged += Adapter_DataSetChanged;
                }

                OnAdapterChanged();
                Populate();
            }
        }

        /// <summary>Called when a new adapter is set, before the children are built.</summary>
        internal virtual void OnAdapterChanged()
        {
        }

        /// <summary>Builds the children again from the adapter: by default one view per item, in order.</summary>
        internal virtual void Populate()
        {
            RemoveAllViews();

            var count = _adapter?.Count ?? 0;

            for (var position = 0; position < count; position++)
            {
                AddItemView(_adapter.GetView(position, null, this));
            }
        }

        /// <summary>Adds an item's view as a child, taking it from a former parent.</summary>
        internal void AddItemView(View view)
        {
            if (view == null)
            {
                return;
            }

            if (view.Parent is ViewGroup parent)
            {
                parent.RemoveView(view);
            }

            AddView(view);
        }

        /// <summary>The row id of the item at the position.</summary>
        internal override long ItemIdAt(int position)
        {
            return _adapter is BaseAdapter adapter && position >= 0 && position < adapter.Count ? adapter.GetItemId(position) : position;
        }

        private void Adapter_DataSetChanged(object sender, EventArgs e)
        {
            Populate();
        }
    }

    /// <summary>
    /// A scrolling list of items from an adapter.
    /// </summary>
    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private readonly HashSet<int> _checkedPositions = new HashSet<int>();

        /// <summary>Creates the list for the given context.</summary>
        protected AbsListView(Context context) : base(context)
        {
        }

        /// <summary>Creates the list for the given context with attributes from a layout.</summary>
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Sets whether the item at the position is checked.</summary>
        public void SetItemChecked(int position, bool value)
        {
            if (value)
            {
                _checkedPositions.Add(position);
            }
            else
            {
                _checkedPositions.Remove(position);
            }
        }
    }

    /// <summary>
    /// A vertical list of items from an adapter.
    /// </summary>
    public class ListView : AbsListView
    {
        /// <summary>Creates the list for the given context.</summary>
        public ListView(Context context) : base(context)
        {
        }

        /// <summary>Creates the list for the given context with attributes from a layout.</summary>
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Height of the divider between items, in pixels.</summary>
        public int DividerHeight { get; set; }
    }

    /// <summary>
    /// An adapter view that shows one item at a time.
    /// </summary>
    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        /// <summary>Creates the spinner for the given context.</summary>
        protected AbsSpinner(Context context) : base(context)
        {
        }

        /// <summary>Creates the spinner for the given context with attributes from a layout.</summary>
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Creates the spinner for the given context with attributes and a default style.</summary>
        protected AbsSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>A new adapter selects its first item, as on Android.</summary>
        internal override void OnAdapterChanged()
        {
            SelectedItemPosition = Adapter != null && Adapter.Count > 0 ? 0 : InvalidPosition;
        }

        /// <summary>The one child is the view of the selected item, as the closed spinner shows it.</summary>
        internal override void Populate()
        {
            RemoveAllViews();

            var count = Adapter?.Count ?? 0;

            if (SelectedItemPosition >= count)
            {
                SelectedItemPosition = count > 0 ? count - 1 : InvalidPosition;
            }
            else if (SelectedItemPosition < 0 && count > 0)
            {
                SelectedItemPosition = 0;
            }

            if (SelectedItemPosition >= 0)
            {
                AddItemView(Adapter.GetView(SelectedItemPosition, null, this));
            }
        }

        /// <summary>Selects the item at the position; a change shows its view.</summary>
        public virtual void SetSelection(int position)
        {
            Select(position);
        }

        /// <summary>Selects the item at the position, with or without animation.</summary>
        public virtual void SetSelection(int position, bool animate)
        {
            Select(position);
        }

        /// <summary>A spinner takes taps itself (it opens its drop-down, which is not drawn here).</summary>
        internal override bool IsClickable => true;

        /// <summary>A tap on the shown item opens the drop-down: nothing is picked.</summary>
        internal override bool OnChildTapped(View child)
        {
            return PerformClick();
        }

        /// <summary>Picks the item at the position from the drop-down: selects it (through SetSelection) and raises ItemClick.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (!Enabled)
            {
                return false;
            }

            SetSelection(position);
            base.PerformItemClick(view, position, id);
            return true;
        }

        private void Select(int position)
        {
            var count = Adapter?.Count ?? 0;

            if (position < 0 || position >= count || position == SelectedItemPosition)
            {
                return;
            }

            SelectedItemPosition = position;
            Populate();
        }
    }

    /// <summary>
    /// A drop-down list of items from an adapter.
    /// </summary>
    public class Spinner : AbsSpinner
    {
        private Drawable _popupBackground;

        /// <summary>Creates the spinner for the given context.</summary>
        public Spinner(Context context) : base(context)
        {
        }

        /// <summary>Creates the spinner for the given context with attributes from a layout.</summary>
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Creates the spinner for the given context with attributes and a default style.</summary>
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>Sets the background of the drop-down.</summary>
        public void SetPopupBackgroundDrawable(Drawable background)
        {
            _popupBackground = background;
        }
    }
}
