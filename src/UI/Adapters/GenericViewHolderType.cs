/*
 * Stores the entity that GenericItemAdapter binds to this row through SetCurrentItem; subclasses
 * override SetCurrentItem to fill their views.
 */
using Android.Support.V7.Widget;
using Android.Views;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    public class GenericViewHolderType<T> : RecyclerView.ViewHolder
    {
        protected T CurrentItem;

        public GenericViewHolderType(View itemView) : base(itemView)
        {
        }

        public virtual void SetCurrentItem(T item)
        {
            CurrentItem = item;
        }

        public virtual T GetCurrentItem()
        {
            return CurrentItem;
        }
    }
}
