using Android.Content;
using Android.Support.V7.Widget;

namespace Put.Io.Client.Android.Code.Classes.UI.Controls
{
    /// <summary>
    /// Grid that fits as many columns of a given width as the available space holds, and at
    /// least one. The span count is worked out again on every layout, so it follows size and
    /// rotation changes.
    /// </summary>
    class CustomGridLayoutManager : GridLayoutManager
    {
        private readonly int _columnWidth;

        /// <summary>
        /// Starts with one span; the real count is set on the first layout, once the size is known.
        /// </summary>
        public CustomGridLayoutManager(Context context, int columnWidthPx, int orientation, bool reverseLayout)
            : base(context, 1, orientation, reverseLayout)
        {
            _columnWidth = columnWidthPx > 0 ? columnWidthPx : 1;
        }

        public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state)
        {
            // Columns run across a vertical grid and down a horizontal one.
            var totalSpace = Orientation == Vertical
                ? Width - PaddingRight - PaddingLeft
                : Height - PaddingTop - PaddingBottom;

            // Before the view is measured the space is 0, and the current count is kept.
            if (totalSpace > 0)
            {
                var spanCount = System.Math.Max(1, totalSpace / _columnWidth);
                if (spanCount != SpanCount)
                {
                    SpanCount = spanCount;
                }
            }

            base.OnLayoutChildren(recycler, state);
        }
    }
}
