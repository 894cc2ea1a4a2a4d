/*
 * Lists media details in a RecyclerView with text filtering, a media-type tag filter, and posters
 * that fill in as they download. The view holder starts in a blinking placeholder state and
 * switches to styled text and a rounded poster once SetCurrentItem receives an item, taking the
 * poster from the item or from the shared ImageCache. While attached, the adapter listens for
 * ImageCache downloads, stores each arriving bitmap on the first matching filtered item and
 * refreshes that row. Filtering rebuilds the visible list from Items and applies the changes
 * through DiffUtil, with MediaItemDifferenceCallback matching items by ImdbId.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Animation;
using Android.App;
using Android.Graphics;
using Android.Support.V7.App;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    public class MediaDetailsViewHolder : GenericViewHolderType<MediaDetails>
    {
        private View _viewMain;
        private TextView _txtMediaTitle;
        private TextView _txtMediaSubtitle;
        private ImageView _imgMediaPoster;
        private ImageView _imgMediaDetailsWatchedStatus;

        public event System.EventHandler<MediaDetails> OnItemSelected;

        public MediaDetailsViewHolder(View itemView) : base(itemView)
        {
            CreateView(itemView);
        }

        public void CreateView(View mainView)
        {
            _viewMain = mainView;
            _txtMediaTitle = mainView.FindViewById<TextView>(Resource.Id.MediaListItemTitle);
            _txtMediaSubtitle = mainView.FindViewById<TextView>(Resource.Id.MediaListItemSubtitle);
            _imgMediaPoster = mainView.FindViewById<ImageView>(Resource.Id.MediaListItemPoster);
            _imgMediaDetailsWatchedStatus = mainView.FindViewById<ImageView>(Resource.Id.MediaListItemWatchedStatus);

            Utilities.Utilities.SetDefaultFormalTypeface(_viewMain);

            UpdateLoadingUi();

            _viewMain.Click += ViewMain_OnClick;
        }

        /// <summary>
        /// Placeholder look: gray text on a gray background turns both labels into blinking gray
        /// bars until real data is bound.
        /// </summary>
        private void UpdateLoadingUi()
        {
            var animation =
                global::Android.Views.Animations.AnimationUtils.LoadAnimation(Utilities.Utilities.GetContext(),
                    Resource.Animation.blink);

            _txtMediaTitle.StartAnimation(animation);
            _txtMediaSubtitle.StartAnimation(animation);
            _imgMediaPoster.StartAnimation(animation);
            _imgMediaDetailsWatchedStatus.Visibility = ViewStates.Gone;

            _txtMediaTitle.Text = "Awaiting Details...";
            _txtMediaSubtitle.Text = "Awaiting Details..";
            _imgMediaPoster.SetBackgroundResource(Resource.Mipmap.icon_movie);
            _txtMediaTitle.SetBackgroundColor(Color.LightGray);
            _txtMediaSubtitle.SetBackgroundColor(Color.LightGray);
            _txtMediaTitle.SetTextColor(Color.LightGray);
            _txtMediaSubtitle.SetTextColor(Color.LightGray);
        }

        /// <summary>
        /// Undoes the placeholder text styling. The poster keeps blinking here, because
        /// SetCurrentItem stops that only when an image exists.
        /// </summary>
        private void UpdateLoadedUi()
        {
            _txtMediaTitle.ClearAnimation();
            _txtMediaSubtitle.ClearAnimation();
            _imgMediaDetailsWatchedStatus.Visibility = ViewStates.Gone;
            _txtMediaTitle.SetBackgroundColor(Color.Transparent);
            _txtMediaSubtitle.SetBackgroundColor(Color.Transparent);
            _txtMediaTitle.SetTextColor(Color.ParseColor("#eeeeee"));
            _txtMediaSubtitle.SetTextColor(Color.ParseColor("#aaaaaa"));
        }

        public override void SetCurrentItem(MediaDetails item)
        {
            base.SetCurrentItem(item);

            UpdateLoadedUi();

            _txtMediaTitle.Text = item.Title;
            // The subtitle is the type in title case followed by the year, using the current
            // culture. For example, type "movie" with year 2012 gives "Movie (2012)", and a null
            // year gives "Movie ( - )".
            _txtMediaSubtitle.Text = $"{System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(item.Type)} ({(item.Year?.ToString() ?? " - ")})";
            _imgMediaDetailsWatchedStatus.Visibility = item.WatchedStatus ? ViewStates.Visible : ViewStates.Gone;

            // A bitmap already set on the item comes first; otherwise the cache is asked by poster
            // location. Without either, the poster blinks over the placeholder icon until a
            // download triggers a rebind.
            var posterImage = item.PosterImage ?? ImageCache.GetInstance().Find(item.PosterLocation);
            if (posterImage != null)
            {
                _imgMediaPoster.ClearAnimation();
                _imgMediaPoster.SetImageBitmap(Utilities.Utilities.GetRoundedCornerBitmap(posterImage, 4));
                return;
            }

            var animation =
                global::Android.Views.Animations.AnimationUtils.LoadAnimation(Utilities.Utilities.GetContext(),
                    Resource.Animation.blink);
            _imgMediaPoster.StartAnimation(animation);
            _imgMediaPoster.SetImageBitmap(null);
            _imgMediaPoster.SetBackgroundResource(Resource.Mipmap.icon_movie);
        }

        private void ViewMain_OnClick(object sender, System.EventArgs e)
        {
            OnItemSelected?.Invoke(this, CurrentItem);
        }
    }

    public class MediaDetailsItemAdapter : GenericItemAdapter<MediaDetails, MediaDetailsViewHolder>
    {
        public new event System.EventHandler<MediaDetails> OnItemSelected;
        private string[] _tags;

        public MediaDetailsItemAdapter(AppCompatActivity context, RecyclerView recyclerView, int itemLayoutResourceId,
           List<MediaDetails> items) : base(context, recyclerView, itemLayoutResourceId, items)
        {
            _tags = new string[0];

            ImageCache.GetInstance().OnImageDownloaded += ImageCache_OnImageDownloaded;
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // Removing before adding keeps a single subscription when the constructor's
            // subscription is still active, so a re-attach does not refresh rows twice per
            // download.
            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            ImageCache.GetInstance().OnImageDownloaded += ImageCache_OnImageDownloaded;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            base.OnDetachedFromRecyclerView(recyclerView);
        }

        /// <summary>
        /// The list work is posted to the UI thread. Only the first filtered item with that poster
        /// location receives the bitmap, and the bitmap is kept on the item so later binds skip the
        /// cache lookup.
        /// </summary>
        private void ImageCache_OnImageDownloaded(string imageLocation, Bitmap imageObj, object context)
        {
            if (imageObj == null) return;

            ((Activity)Context)?.RunOnUiThread(() =>
            {
                var index = FilteredItems.FindIndex(i => i.PosterLocation == imageLocation);
                if (index == -1) return;

                FilteredItems[index].PosterImage = imageObj;
                NotifyItemChanged(index);
            });
        }

        protected override void OnViewHolderCreated(MediaDetailsViewHolder viewHolder)
        {
            viewHolder.OnItemSelected += ViewHolder_OnItemSelected;
        }

        private void ViewHolder_OnItemSelected(object sender, MediaDetails e)
        {
            OnItemSelected?.Invoke(this, e);
        }

        protected override void UpdateItem(MediaDetails existingItem, MediaDetails newItem)
        {
            existingItem.Update(newItem);
        }

        /// <summary>
        /// Expects text already trimmed and lowercased by Filter. The title test is a substring
        /// match. An active tag set then keeps only items whose lowercased Type is in it, so tags
        /// match only when given in lower case. For example, text "star" with tags {"movie"} keeps
        /// a "Star Wars" of type movie and drops one of type series.
        /// </summary>
        protected override List<MediaDetails> OnFilterTextChanged(string text)
        {
            var filteredList = string.IsNullOrWhiteSpace(text) ? Items.ToList() : Items.Where(i => i.Title.ToLower().Contains(text)).ToList();
            filteredList =
                _tags.Any()
                    ? filteredList.Where(i => _tags.Contains(i.Type.ToLower())).ToList()
                    : filteredList;

            return filteredList;
        }

        public void SetMediaTypeTagFilter(string[] tags, bool update = true)
        {
            // A null tag array clears the tag filter. The last text filter is then reapplied so
            // both filters stay combined.
            _tags = tags ?? new string[0];

            Filter(LastFilter, update);
        }

        public override void Filter(string text, bool update = true)
        {
            text = text ?? "";
            // Normalizes the text once and saves it, e.g. "  Star " becomes "star", so
            // SetMediaTypeTagFilter can reapply the same text later.
            LastFilter = text = text.Trim().ToLower();

            var oldItems = FilteredItems;
            var newItems = OnFilterTextChanged(text);
            var callback = new MediaItemDifferenceCallback(oldItems, newItems);
            var res = DiffUtil.CalculateDiff(callback);

            // FilteredItems is swapped in before the updates are dispatched, so rows bound during
            // dispatch read the new list.
            FilteredItems = newItems;
            res.DispatchUpdatesTo(this);
        }
    }

    /// <summary>
    /// Both checks compare only ImdbId, so an item that keeps its id counts as unchanged and the
    /// diff issues no change for it. A null entry and an entry with a null id compare as equal.
    /// </summary>
    public class MediaItemDifferenceCallback : DiffUtil.Callback
    {
        private readonly List<MediaDetails> _oldItems;
        private readonly List<MediaDetails> _newItems;

        public MediaItemDifferenceCallback(List<MediaDetails> oldItems, List<MediaDetails> newItems)
        {
            _oldItems = oldItems;
            _newItems = newItems;
        }

        public override bool AreContentsTheSame(int oldItemPosition, int newItemPosition)
        {
            return _oldItems[oldItemPosition]?.ImdbId == _newItems[newItemPosition]?.ImdbId;
        }

        public override bool AreItemsTheSame(int oldItemPosition, int newItemPosition)
        {
            return _oldItems[oldItemPosition]?.ImdbId == _newItems[newItemPosition]?.ImdbId;
        }

        public override int NewListSize => _newItems.Count;
        public override int OldListSize => _oldItems.Count;
    }
}
