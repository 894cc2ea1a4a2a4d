// Stands in for the Support V7 DiffUtil.
using Android.Support.V7.Widget;

namespace Android.Support.V7.Util
{
    /// <summary>
    /// Compares an old and a new list and tells an adapter what changed.
    /// </summary>
    public class DiffUtil : Java.Lang.Object
    {
        /// <summary>
        /// Compares the two lists described by <paramref name="cb"/>.
        /// </summary>
        public static DiffResult CalculateDiff(Callback cb)
        {
            var oldSize = cb.OldListSize;
            var newSize = cb.NewListSize;
            var changed = oldSize != newSize;
            for (var i = 0; !changed && i < oldSize; i++)
            {
                changed = !cb.AreItemsTheSame(i, i) || !cb.AreContentsTheSame(i, i);
            }

            return new DiffResult(changed);
        }

        /// <summary>
        /// Describes the two lists to compare.
        /// </summary>
        public abstract class Callback : Java.Lang.Object
        {
            /// <summary>The size of the old list.</summary>
            public abstract int OldListSize { get; }

            /// <summary>The size of the new list.</summary>
            public abstract int NewListSize { get; }

            /// <summary>Whether the two positions hold the same item.</summary>
            public abstract bool AreItemsTheSame(int oldItemPosition, int newItemPosition);

            /// <summary>Whether the same item's contents are unchanged.</summary>
            public abstract bool AreContentsTheSame(int oldItemPosition, int newItemPosition);
        }

        /// <summary>
        /// The outcome of a comparison.
        /// </summary>
        public class DiffResult : Java.Lang.Object
        {
            internal DiffResult(bool changed)
            {
                Changed = changed;
            }

            /// <summary>Whether anything differs between the lists.</summary>
            internal bool Changed { get; }

            /// <summary>
            /// Tells <paramref name="adapter"/> about the differences.
            /// </summary>
            public void DispatchUpdatesTo(RecyclerView.Adapter adapter)
            {
                if (Changed)
                {
                    adapter.NotifyDataSetChanged();
                }
            }
        }
    }
}
