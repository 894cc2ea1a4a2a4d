/*
 * Provides a RecyclerView adapter base that keeps a master list, Items, and a displayed list,
 * FilteredItems, which the subclass's OnFilterTextChanged rebuilds from the current filter text.
 * Every change to the master list goes through AddItem, RemoveItem or SetItems, which then reapply
 * LastFilter and redraw the whole data set. Items are matched by GetHashCode, and that value also
 * serves as the stable item id. View holders are built by reflection around the inflated row view
 * and bound by position to FilteredItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Support.V7.App;
using Android.Support.V7.Widget.Util;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    public abstract class GenericItemAdapter<TEntityType, TViewHolderType> : RecyclerView.Adapter
        where TViewHolderType : GenericViewHolderType<TEntityType>
    {
        protected readonly int ItemLayoutResourceId;
        /// <summary>
        /// Holds the caller's list itself, so outside changes to that list show up here, and
        /// Getitems hands the same instance back.
        /// </summary>
        protected readonly List<TEntityType> Items;
        /// <summary>
        /// Starts as the same instance as Items and stays that way until Filter first runs; after
        /// that it is whatever the subclass returns.
        /// </summary>
        protected List<TEntityType> FilteredItems;
        protected string LastFilter;

        protected readonly AppCompatActivity Context;
        protected readonly RecyclerView RecyclerView;

        protected abstract List<TEntityType> OnFilterTextChanged(string text);

        protected abstract void UpdateItem(TEntityType existingItem, TEntityType newItem);

        /// <summary>
        /// Counts filtered items, so every position passed to this adapter indexes FilteredItems,
        /// not Items.
        /// </summary>
        public override int ItemCount => FilteredItems.Count;

        public int AllItemCount => Items.Count;

        public TEntityType[] AllItems => Items.ToArray();

        public GenericItemAdapter(AppCompatActivity context, RecyclerView recyclerView, int itemLayoutResourceId,
            List<TEntityType> items)
        {
            ItemLayoutResourceId = itemLayoutResourceId;
            Context = context;
            FilteredItems = Items = items;
            LastFilter = "";
            RecyclerView = recyclerView;
            // Stable ids come from GetItemId, so any two items with equal hash codes share an id.
            HasStableIds = true;
        }

        public override long GetItemId(int position)
        {
            // A null entry gets id 0.
            return FilteredItems[position]?.GetHashCode() ?? 0;
        }

        public List<TEntityType> Getitems()
        {
            return Items;
        }

        public List<TEntityType> GetFilteredItems()
        {
            return FilteredItems;
        }

        public void AddItem(TEntityType item)
        {
            // An item whose hash code matches an existing one counts as a duplicate and is merged
            // through UpdateItem instead of being appended.
            var items = Items.Where(i => i.GetHashCode() == item.GetHashCode()).ToArray();

            if (items.Any())
                UpdateItem(items.First(), item);
            else
                Items.Add(item);

            // Rebuilds FilteredItems with the stored filter text so the new or updated item
            // appears only if it matches.
            Filter(LastFilter);
        }

        public virtual void RemoveItem(TEntityType item)
        {
            if (item == null)
                return;

            Items.Remove(item);
            // Besides the Equals match removed above, this drops every remaining item with the
            // same hash code.
            Items.RemoveAll(i => i.GetHashCode() == item.GetHashCode());
            Filter(LastFilter);
        }

        public virtual void SetItems(List<TEntityType> items)
        {
            var newItems = items.ToList();
            Items.Clear();
            // items is copied before the Clear call, so passing the same list as Items keeps
            // its contents.
            Items.AddRange(newItems);

            Filter(LastFilter);
        }

        public void Clear()
        {
            Items.Clear();
            // If Filter has never run, FilteredItems is the same list as Items and is already
            // empty here.
            FilteredItems.Clear();
            NotifyDataSetChanged();
        }

        public virtual void Filter(string text, bool update = true)
        {
            text = text ?? "";
            // Stores the text trimmed and lowercased, e.g. " Foo " becomes "foo", so subclasses
            // always receive normalised text and reapplying LastFilter gives the same result.
            LastFilter = text = text.Trim().ToLower();
            FilteredItems = OnFilterTextChanged(text);
            // Passing false lets a caller rebuild the filtered list without redrawing yet.
            if (update)
                NotifyDataSetChanged();
        }


        public void Update()
        {
            NotifyDataSetChanged();
        }

        public void Update(int index)
        {
            NotifyItemChanged(index);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            TViewHolderType viewHolder = holder as TViewHolderType;
            TEntityType currentItem = FilteredItems[position];
            // A holder of another type is left unbound, without an exception.
            viewHolder?.SetCurrentItem(currentItem);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(ItemLayoutResourceId, parent, false);
            // TViewHolderType needs a public constructor taking a single View, or
            // Activator.CreateInstance throws.
            var viewHolder = (TViewHolderType) Activator.CreateInstance(typeof(TViewHolderType), itemView);
            // Hook for subclasses to wire listeners once per created holder, not on every bind.
            OnViewHolderCreated(viewHolder);
            return viewHolder;
        }

        protected virtual void OnViewHolderCreated(TViewHolderType viewHolder)
        {
        }
    }
}
