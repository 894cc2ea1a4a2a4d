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

        /// <summary>The adapter that supplies the items.</summary>
        public virtual T Adapter { get; set; }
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

        /// <summary>The adapter; setting one selects its first item, as on Android.</summary>
        public override ISpinnerAdapter Adapter
        {
            get
            {
                return base.Adapter;
            }

            set
            {
                base.Adapter = value;
                SelectedItemPosition = value != null && value.Count > 0 ? 0 : InvalidPosition;
            }
        }

        /// <summary>Selects the item at the position.</summary>
        public virtual void SetSelection(int position)
        {
            SelectedItemPosition = position;
        }

        /// <summary>Selects the item at the position, with or without animation.</summary>
        public virtual void SetSelection(int position, bool animate)
        {
            SelectedItemPosition = position;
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
