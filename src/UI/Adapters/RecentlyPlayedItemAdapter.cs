/*
 * Shows recently played media in a RecyclerView, each row giving the media title, the played
 * file's name and a cached poster. Click and long-click events are passed out through the adapter.
 * The view holder reads the poster only from the shared ImageCache, so when a download finishes
 * the adapter only asks for every row with that poster location to be rebound. New entries go to
 * the top of Items, and the current text filter is then reapplied.
 */
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Android.Graphics;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    public class RecentlyPlayedMediaItemViewHolder : GenericViewHolderType<RecentlyPlayedMedia>
    {
        private View _viewMain;
        private TextView _txtMediaTitle;
        private TextView _txtMediaSubtitle;
        private ImageView _imgMediaPoster;

        public event System.EventHandler<RecentlyPlayedMedia> OnItemSelected;
        public event System.EventHandler<RecentlyPlayedMedia> OnItemLongClicked;

        public RecentlyPlayedMediaItemViewHolder(View itemView) : base(itemView)
        {
            CreateView(itemView);
        }

        public void CreateView(View mainView)
        {
            _viewMain = mainView;
            _txtMediaTitle = mainView.FindViewById<TextView>(Resource.Id.MediaListItemTitle);
            _txtMediaSubtitle = mainView.FindViewById<TextView>(Resource.Id.MediaListItemSubtitle);
            _imgMediaPoster = mainView.FindViewById<ImageView>(Resource.Id.MediaListItemPoster);

            Utilities.Utilities.SetDefaultFormalTypeface(_viewMain);

            UpdateLoadingUi();

            _viewMain.Click += ViewMain_OnClick;
            _viewMain.LongClick += ViewMain_OnLongClick;
        }

        /// <summary>
        /// Only the poster blinks in the loading state; the text views keep their layout styling.
        /// </summary>
        private void UpdateLoadingUi()
        {
            var animation =
                global::Android.Views.Animations.AnimationUtils.LoadAnimation(Utilities.Utilities.GetContext(),
                    Resource.Animation.blink);

            _imgMediaPoster.StartAnimation(animation);

            _imgMediaPoster.SetBackgroundResource(Resource.Mipmap.icon_movie);
        }

        public override void SetCurrentItem(RecentlyPlayedMedia item)
        {
            base.SetCurrentItem(item);

            // A null MediaDetails or File gives null label text instead of an exception.
            _txtMediaTitle.Text = item.MediaDetails?.Title;

            _txtMediaSubtitle.Text = item.File?.FileName;

            // The poster location may be null when details are missing. When the cache has
            // nothing, the poster blinks over the placeholder icon until the download handler
            // rebinds the row.
            var posterImage = ImageCache.GetInstance().Find(item.MediaDetails?.PosterLocation);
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

        private void ViewMain_OnLongClick(object sender, View.LongClickEventArgs e)
        {
            OnItemLongClicked?.Invoke(this, CurrentItem);
        }
    }

    public class RecentlyPlayedItemAdapter : GenericItemAdapter<RecentlyPlayedMedia, RecentlyPlayedMediaItemViewHolder>
    {
        public new event System.EventHandler<RecentlyPlayedMedia> OnItemSelected;
        public new event System.EventHandler<RecentlyPlayedMedia> OnItemLongClicked;

        public RecentlyPlayedItemAdapter(AppCompatActivity context, RecyclerView recyclerView, int itemLayoutResourceId,
           List<RecentlyPlayedMedia> items) : base(context, recyclerView, itemLayoutResourceId, items)
        {
            // The adapter subscribes to a shared cache while attached to a RecyclerView, and
            // unsubscribes when detached.
            ImageCache.GetInstance().OnImageDownloaded += ImageCache_OnImageDownloaded;
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            ImageCache.GetInstance().OnImageDownloaded += ImageCache_OnImageDownloaded;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            base.OnDetachedFromRecyclerView(recyclerView);
        }

        /// <summary>
        /// Unlike the media details adapter, this does not store the bitmap on the item. Every
        /// matching row, not just the first, is notified and then reads the image from the cache in
        /// SetCurrentItem.
        /// </summary>
        private void ImageCache_OnImageDownloaded(string imageLocation, Bitmap imageObj, object context)
        {
            if (imageObj == null) return;

            ((Activity)Context)?.RunOnUiThread(() =>
            {
                for (var i = 0; i < FilteredItems.Count; ++i)
                {
                    var item = FilteredItems[i];
                    if (item.MediaDetails?.PosterLocation != imageLocation) continue;

                    NotifyItemChanged(i);
                }
            });
        }

        public void AddItem(RecentlyPlayedMedia item)
        {
            // Newest first: inserting at index 0 and refiltering with the saved text puts the
            // entry at the top when it passes the filter.
            Items.Insert(0, item);

            Filter(LastFilter, true);
        }

        protected override void OnViewHolderCreated(RecentlyPlayedMediaItemViewHolder viewHolder)
        {
            viewHolder.OnItemSelected += ViewHolder_OnItemSelected;
            viewHolder.OnItemLongClicked += ViewHolder_OnItemLongClicked;
        }

        private void ViewHolder_OnItemSelected(object sender, RecentlyPlayedMedia e)
        {
            OnItemSelected?.Invoke(this, e);
        }

        private void ViewHolder_OnItemLongClicked(object sender, RecentlyPlayedMedia e)
        {
            OnItemLongClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Copies the fields into the existing instance, so the same reference stays in Items.
        /// </summary>
        protected override void UpdateItem(RecentlyPlayedMedia existingItem, RecentlyPlayedMedia newItem)
        {
            existingItem.File = newItem.File;
            existingItem.MediaDetails = newItem.MediaDetails;
            existingItem.FileId = newItem.FileId;
            existingItem.MediaDetailId = newItem.MediaDetailId;
            existingItem.PlayedAt = newItem.PlayedAt;
        }

        protected override List<RecentlyPlayedMedia> OnFilterTextChanged(string text)
        {
            // Blank text returns Items itself, not a copy. Otherwise, entries missing details or a
            // title are excluded, and the title test is a lowercase substring match.
            return string.IsNullOrWhiteSpace(text) ? Items : Items.Where(i => i.MediaDetails?.Title?.ToLower().Contains(text) ?? false).ToList();
        }
    }
}
