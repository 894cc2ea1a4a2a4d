// Stands in for the Support V7 RecyclerView with its adapter, view holder, layout manager, decoration and animator.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// A list that shows an adapter's items through view holders.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        /// <summary>The position of a holder that is not bound to an item.</summary>
        public const int NoPosition = -1;

        /// <summary>The id of an item without a stable id.</summary>
        public const long NoId = -1;

        private readonly List<ItemDecoration> _itemDecorations = new List<ItemDecoration>();
        /// <summary>How often one bind starts over when the adapter changes while it is bound.</summary>
        private const int MaxBindPasses = 10;

        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private Adapter _adapter;
        private bool _binding;
        private bool _bindAgain;
        private LayoutManager _layoutManager;
        private ItemAnimator _itemAnimator = new DefaultItemAnimator();

        /// <summary>Creates the list.</summary>
        public RecyclerView(Context context) : base(context)
        {
        }

        /// <summary>Creates the list from layout attributes.</summary>
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Creates the list from layout attributes and a default style.</summary>
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// Whether the adapter's changes never change the list's own size.
        /// </summary>
        public bool HasFixedSize { get; set; }

        /// <summary>
        /// The decorations added with <see cref="AddItemDecoration"/>.
        /// </summary>
        internal IReadOnlyList<ItemDecoration> ItemDecorations => _itemDecorations;

        /// <summary>
        /// Returns the adapter supplying the items, or null.
        /// </summary>
        public Adapter GetAdapter()
        {
            return _adapter;
        }

        /// <summary>
        /// Sets the adapter supplying the items.
        /// </summary>
        public virtual void SetAdapter(Adapter adapter)
        {
            if (_adapter == adapter)
            {
                return;
            }

            _adapter?.Detach(this);
            _adapter?.OnDetachedFromRecyclerView(this);
            RecycleFrom(0);
            _adapter = adapter;
            _adapter?.Attach(this);
            _adapter?.OnAttachedToRecyclerView(this);
            BindAll();
        }

        /// <summary>
        /// Returns the layout manager placing the items, or null.
        /// </summary>
        public LayoutManager GetLayoutManager()
        {
            return _layoutManager;
        }

        /// <summary>
        /// Sets the layout manager placing the items.
        /// </summary>
        public virtual void SetLayoutManager(LayoutManager layout)
        {
            if (_layoutManager != null)
            {
                _layoutManager.RecyclerView = null;
            }

            _layoutManager = layout;
            if (layout != null)
            {
                layout.RecyclerView = this;
            }

            BindAll();
        }

        /// <summary>
        /// Binds every item of the adapter, in order, as the list's children: a holder whose view type still fits its
        /// position is bound again, others are created; holders left over are recycled. No scrolling window: all rows are shown.
        /// </summary>
        internal void BindAll()
        {
            if (_binding)
            {
                _bindAgain = true;
                return;
            }

            _binding = true;
            var passes = 0;

            try
            {
                do
                {
                    passes++;
                    _bindAgain = false;
                    var count = _adapter?.ItemCount ?? 0;

                    for (var position = 0; position < count && !_bindAgain; position++)
                    {
                        var viewType = _adapter.GetItemViewType(position);
                        ViewHolder holder = position < _holders.Count ? _holders[position] : null;

                        if (holder == null || holder.ItemViewType != viewType)
                        {
                            if (holder != null)
                            {
                                Recycle(holder);
                            }

                            holder = _adapter.OnCreateViewHolder(this, viewType);
                            holder.ItemViewType = viewType;

                            if (position < _holders.Count)
                            {
                                _holders[position] = holder;
                            }
                            else
                            {
                                _holders.Add(holder);
                            }
                        }

                        holder.AdapterPosition = position;
                        _adapter.OnBindViewHolder(holder, position);
                    }

                    if (!_bindAgain)
                    {
                        RecycleFrom(count);
                    }
                }
                while (_bindAgain && passes < MaxBindPasses);

                if (!ShowsHolders())
                {
                    RemoveAllViews();

                    foreach (var holder in _holders)
                    {
                        if (holder.ItemView.Parent is ViewGroup parent)
                        {
                            parent.RemoveView(holder.ItemView);
                        }

                        AddView(holder.ItemView);
                    }
                }

                _layoutManager?.OnLayoutChildren(new Recycler(), new State(_holders.Count));
            }
            finally
            {
                _binding = false;
            }
        }

        /// <summary>Whether the children already are the holders' views, in order.</summary>
        private bool ShowsHolders()
        {
            if (ChildCount != _holders.Count)
            {
                return false;
            }

            for (var i = 0; i < _holders.Count; i++)
            {
                if (GetChildAt(i) != _holders[i].ItemView)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Recycles the holders from <paramref name="start"/> on and drops them.</summary>
        private void RecycleFrom(int start)
        {
            while (_holders.Count > start)
            {
                var holder = _holders[_holders.Count - 1];
                _holders.RemoveAt(_holders.Count - 1);
                Recycle(holder);
            }
        }

        /// <summary>Hands a holder back to the adapter; it no longer stands for a position.</summary>
        private void Recycle(ViewHolder holder)
        {
            holder.AdapterPosition = NoPosition;
            _adapter?.OnViewRecycled(holder);
        }

        /// <summary>
        /// Returns the animator of item changes.
        /// </summary>
        public ItemAnimator GetItemAnimator()
        {
            return _itemAnimator;
        }

        /// <summary>
        /// Adds a decoration drawn around the items.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor)
        {
            _itemDecorations.Add(decor);
        }

        /// <summary>
        /// Removes a decoration added earlier.
        /// </summary>
        public void RemoveItemDecoration(ItemDecoration decor)
        {
            _itemDecorations.Remove(decor);
        }

        /// <summary>
        /// Scrolls so that the item at <paramref name="position"/> is shown.
        /// </summary>
        public void ScrollToPosition(int position)
        {
            _layoutManager?.ScrollToPosition(position);
        }

        /// <summary>
        /// Supplies the items of a <see cref="RecyclerView"/> and binds them to view holders.
        /// </summary>
        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<RecyclerView> _lists = new List<RecyclerView>();

            /// <summary>Creates the adapter.</summary>
            protected Adapter()
            {
            }

            /// <summary>The number of items.</summary>
            public abstract int ItemCount { get; }

            /// <summary>Whether each item has a stable id from <see cref="GetItemId"/>.</summary>
            public bool HasStableIds { get; set; }

            /// <summary>Creates a view holder for items of type <paramref name="viewType"/>.</summary>
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            /// <summary>Shows the item at <paramref name="position"/> in <paramref name="holder"/>.</summary>
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            /// <summary>Returns the stable id of the item at <paramref name="position"/>.</summary>
            public virtual long GetItemId(int position)
            {
                return NoId;
            }

            /// <summary>Returns the view type of the item at <paramref name="position"/>.</summary>
            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            /// <summary>Called when a list starts using the adapter.</summary>
            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView)
            {
            }

            /// <summary>Called when a list stops using the adapter.</summary>
            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView)
            {
            }

            /// <summary>Called when a holder is put aside for reuse.</summary>
            public virtual void OnViewRecycled(Java.Lang.Object holder)
            {
            }

            /// <summary>Tells the list that every item may have changed: the lists showing the adapter bind every item again.</summary>
            public void NotifyDataSetChanged()
            {
                NotifyLists();
            }

            /// <summary>Tells the list that the item at <paramref name="position"/> changed: the lists bind every item again.</summary>
            public void NotifyItemChanged(int position)
            {
                NotifyLists();
            }

            /// <summary>Starts telling <paramref name="list"/> about changes.</summary>
            internal void Attach(RecyclerView list)
            {
                lock (_lists)
                {
                    _lists.Add(list);
                }
            }

            /// <summary>Stops telling <paramref name="list"/> about changes.</summary>
            internal void Detach(RecyclerView list)
            {
                lock (_lists)
                {
                    _lists.Remove(list);
                }
            }

            private void NotifyLists()
            {
                RecyclerView[] lists;

                lock (_lists)
                {
                    lists = _lists.ToArray();
                }

                foreach (var list in lists)
                {
                    list.BindAll();
                }
            }
        }

        /// <summary>
        /// Holds the view of one item and its position in the adapter.
        /// </summary>
        public abstract class ViewHolder : Java.Lang.Object
        {
            /// <summary>Creates the holder of <paramref name="itemView"/>.</summary>
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new System.ArgumentNullException(nameof(itemView));
            }

            /// <summary>The item's view.</summary>
            internal View ItemView { get; }

            /// <summary>The adapter position of the bound item, or <see cref="NoPosition"/>.</summary>
            public int AdapterPosition { get; internal set; } = NoPosition;

            /// <summary>The view type the holder was created for.</summary>
            internal int ItemViewType { get; set; }
        }

        /// <summary>
        /// Places the items of a <see cref="RecyclerView"/>.
        /// </summary>
        public abstract class LayoutManager : Java.Lang.Object
        {
            /// <summary>The list this manager places items for, or null.</summary>
            internal RecyclerView RecyclerView { get; set; }

            /// <summary>The position last scrolled to.</summary>
            internal int ScrollPosition { get; private set; }

            /// <summary>The list's width in pixels (0 when not attached).</summary>
            public int Width => RecyclerView?.Width ?? 0;

            /// <summary>The list's height in pixels (0 until the stand-in lays views out).</summary>
            public int Height => 0;

            /// <summary>The list's left padding in pixels (0 until the stand-in lays views out).</summary>
            public int PaddingLeft => 0;

            /// <summary>The list's top padding in pixels (0 until the stand-in lays views out).</summary>
            public int PaddingTop => 0;

            /// <summary>The list's right padding in pixels (0 until the stand-in lays views out).</summary>
            public int PaddingRight => 0;

            /// <summary>The list's bottom padding in pixels (0 until the stand-in lays views out).</summary>
            public int PaddingBottom => 0;

            /// <summary>Places the adapter's items; the base places nothing.</summary>
            public virtual void OnLayoutChildren(Recycler recycler, State state)
            {
            }

            /// <summary>Returns the state to restore later (none by default).</summary>
            public virtual IParcelable OnSaveInstanceState()
            {
                return null;
            }

            /// <summary>Scrolls so that the item at <paramref name="position"/> is shown.</summary>
            public virtual void ScrollToPosition(int position)
            {
                ScrollPosition = position;
            }
        }

        /// <summary>
        /// Keeps the views of items put aside for reuse.
        /// </summary>
        public sealed class Recycler : Java.Lang.Object
        {
            internal Recycler()
            {
            }
        }

        /// <summary>
        /// What a layout pass needs to know about the list (e.g. its item count).
        /// </summary>
        public sealed class State : Java.Lang.Object
        {
            internal State(int itemCount)
            {
                ItemCount = itemCount;
            }

            /// <summary>The number of items to place.</summary>
            internal int ItemCount { get; }
        }

        /// <summary>
        /// Draws around or between the items.
        /// </summary>
        public abstract class ItemDecoration : Java.Lang.Object
        {
        }

        /// <summary>
        /// Animates item changes.
        /// </summary>
        public abstract class ItemAnimator : Java.Lang.Object
        {
            /// <summary>Duration of add animations in milliseconds.</summary>
            public long AddDuration { get; set; } = 120;

            /// <summary>Duration of change animations in milliseconds.</summary>
            public long ChangeDuration { get; set; } = 250;

            /// <summary>Duration of move animations in milliseconds.</summary>
            public long MoveDuration { get; set; } = 250;

            /// <summary>Duration of remove animations in milliseconds.</summary>
            public long RemoveDuration { get; set; } = 120;
        }
    }

    /// <summary>
    /// An item animator that can skip change animations.
    /// </summary>
    public abstract class SimpleItemAnimator : RecyclerView.ItemAnimator
    {
        /// <summary>Whether changed items are animated.</summary>
        public bool SupportsChangeAnimations { get; set; } = true;
    }

    /// <summary>
    /// The animator a list starts with.
    /// </summary>
    internal sealed class DefaultItemAnimator : SimpleItemAnimator
    {
    }

    /// <summary>
    /// Places the items in one row or column.
    /// </summary>
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        /// <summary>Items in a row.</summary>
        public const int Horizontal = 0;

        /// <summary>Items in a column.</summary>
        public const int Vertical = 1;

        /// <summary>Creates a vertical layout.</summary>
        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        /// <summary>Creates a layout in the given orientation, optionally from the end.</summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Context = context;
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        internal Context Context { get; }

        /// <summary>Whether items run across (<see cref="Horizontal"/>) or down (<see cref="Vertical"/>).</summary>
        public int Orientation { get; set; }

        internal bool ReverseLayout { get; }
    }

    /// <summary>
    /// Places the items in a grid of columns (or rows).
    /// </summary>
    public class GridLayoutManager : LinearLayoutManager
    {
        private int _spanCount;

        /// <summary>Creates a vertical grid with <paramref name="spanCount"/> columns.</summary>
        public GridLayoutManager(Context context, int spanCount) : this(context, spanCount, Vertical, false)
        {
        }

        /// <summary>Creates a grid with <paramref name="spanCount"/> spans in the given orientation.</summary>
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        /// <summary>
        /// The number of columns (or rows); at least 1.
        /// </summary>
        public int SpanCount
        {
            get => _spanCount;
            set => _spanCount = value < 1 ? 1 : value;
        }
    }

    /// <summary>
    /// A decoration that draws a divider between the items.
    /// </summary>
    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        /// <summary>Dividers between items in a row.</summary>
        public const int Horizontal = 0;

        /// <summary>Dividers between items in a column.</summary>
        public const int Vertical = 1;

        /// <summary>Creates the decoration for the given orientation.</summary>
        public DividerItemDecoration(Context context, int orientation)
        {
            Orientation = orientation;
        }

        internal int Orientation { get; }

        internal Android.Graphics.Drawables.Drawable Drawable { get; private set; }

        /// <summary>Sets the divider drawn between items.</summary>
        public void SetDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
            Drawable = drawable;
        }
    }
}
