/*
 * Shows one recently played media entry as title, file name and rounded poster, and raises
 * OnItemSelected with the bound item when tapped. The poster comes from the shared ImageCache. It
 * is applied at once if cached, or later when the cache's OnImageDownloaded event reports the
 * matching location. That cache-wide subscription is dropped when the view detaches and restored
 * when it attaches, and on attach the cache is checked again for a poster that finished while
 * detached.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Controls
{
    public class RecentlyPlayedMediaItemView : LinearLayout
    {
        public event EventHandler<RecentlyPlayedMedia> OnItemSelected;

        private readonly View _viewMain;
        private readonly TextView _txtMediaTitle, _txtMediaSubtitle;
        private readonly ImageView _imgMediaPoster;
        /// <summary>
        /// Stays null until SetCurrentItem runs; the download handler and the attach check both
        /// test for that, and a tap before binding raises OnItemSelected with null.
        /// </summary>
        private RecentlyPlayedMedia _recentlyPlayedMedia;

        public RecentlyPlayedMediaItemView(Context context, IAttributeSet attributeSet)
            : base(context, attributeSet)
        {
            LayoutInflater inflater = LayoutInflater.From(Context);
            _viewMain = inflater.Inflate(Resource.Layout.recycler_item_recently_watched, this, true);

            _txtMediaTitle = _viewMain.FindViewById<TextView>(Resource.Id.recentlyWatchedListItem_txtMediaTitle);
            _txtMediaSubtitle = _viewMain.FindViewById<TextView>(Resource.Id.recentlyWatchedListItem_txtMediaSubtitle);
            _imgMediaPoster = _viewMain.FindViewById<ImageView>(Resource.Id.recentlyWatchedListItem_imgMediaPoster);
            _recentlyPlayedMedia = null;

            Utilities.Utilities.SetDefaultFormalTypeface(_viewMain);
            // This subscribes to a cache-wide event. It is removed when the view leaves the window
            // and added again when it returns.
            ImageCache.GetInstance().OnImageDownloaded += ImageCache_OnImageDownloaded;
            _viewMain.Click += ViewMain_OnClick;
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Removing first keeps exactly one subscription, since the constructor already
            // subscribed and removing an absent handler does nothing.
            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            ImageCache.GetInstance().OnImageDownloaded += ImageCache_OnImageDownloaded;

            // Downloads finishing while the view was detached were not delivered, so the cache is
            // read again here.
            Bitmap cachedPoster = _recentlyPlayedMedia == null ? null
                : ImageCache.GetInstance().Find(_recentlyPlayedMedia.MediaDetails?.PosterLocation);
            if (cachedPoster != null)
            {
                _imgMediaPoster.ClearAnimation();
                // Poster corners are rounded with radius 4.
                _imgMediaPoster.SetImageBitmap(Utilities.Utilities.GetRoundedCornerBitmap(cachedPoster, 4));
            }
        }

        protected override void OnDetachedFromWindow()
        {
            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            base.OnDetachedFromWindow();
        }

        /// <summary>
        /// Draws a placeholder: shimmer on all three views, and gray text on a gray background so
        /// the placeholder text blends in.
        /// </summary>
        private void UpdateLoadingUi()
        {
            var animation = AnimationUtils.LoadAnimation(Utilities.Utilities.GetContext(),
                Resource.Animation.shimmer_animation);

            _txtMediaTitle.StartAnimation(animation);
            _txtMediaSubtitle.StartAnimation(animation);
            _imgMediaPoster.StartAnimation(animation);

            _txtMediaTitle.Text = "Awaiting Details...";
            _txtMediaSubtitle.Text = "Awaiting Details..";

            _imgMediaPoster.SetBackgroundResource(Resource.Drawable.recently_watched_poster_loader);
            _txtMediaTitle.SetBackgroundColor(Color.LightGray);
            _txtMediaSubtitle.SetBackgroundColor(Color.LightGray);

            _txtMediaTitle.SetTextColor(Color.LightGray);
            _txtMediaSubtitle.SetTextColor(Color.LightGray);
        }

        /// <summary>
        /// Undoes only the text styling of the loading placeholder; the poster is handled
        /// separately in SetCurrentItem.
        /// </summary>
        private void UpdateLoadedUi()
        {
            _txtMediaTitle.ClearAnimation();
            _txtMediaSubtitle.ClearAnimation();

            _txtMediaTitle.SetBackgroundColor(Color.Transparent);
            _txtMediaSubtitle.SetBackgroundColor(Color.Transparent);

            _txtMediaTitle.SetTextColor(Color.ParseColor("#eeeeee"));
            _txtMediaSubtitle.SetTextColor(Color.ParseColor("#aaaaaa"));
        }

        public void SetCurrentItem(RecentlyPlayedMedia item)
        {
            _recentlyPlayedMedia = item;
            // A missing MediaDetails leaves the title empty, but item.File must be set.
            _txtMediaTitle.Text = item.MediaDetails?.Title;
            _txtMediaSubtitle.Text = item.File.FileName;

            UpdateLoadedUi();
            Bitmap cachedPoster = ImageCache.GetInstance().Find(item.MediaDetails?.PosterLocation);

            if (cachedPoster != null)
            {
                _imgMediaPoster.ClearAnimation();
                _imgMediaPoster.SetImageBitmap(Utilities.Utilities.GetRoundedCornerBitmap(cachedPoster, 4));
            }
            else
            {
                var animation = AnimationUtils.LoadAnimation(Utilities.Utilities.GetContext(),
                    Resource.Animation.shimmer_animation);
                _imgMediaPoster.StartAnimation(animation);
                // Clears the bitmap from any item bound earlier, so the shimmer placeholder shows
                // until the poster arrives.
                _imgMediaPoster.SetImageBitmap(null);
                _imgMediaPoster.SetBackgroundResource(Resource.Drawable.recently_watched_poster_loader);
            }
        }

        private void ImageCache_OnImageDownloaded(string imageLocation, Bitmap imageObj, object context)
        {
            // Every view receives every download, so only the poster for the current item is
            // applied. Downloads that arrive before SetCurrentItem has run are ignored.
            if (_recentlyPlayedMedia == null || imageLocation != _recentlyPlayedMedia.MediaDetails?.PosterLocation)
                return;

            _imgMediaPoster.ClearAnimation();
            _imgMediaPoster.SetImageBitmap(Utilities.Utilities.GetRoundedCornerBitmap(imageObj, 4));
        }

        private void ViewMain_OnClick(object sender, EventArgs e)
        {
            OnItemSelected?.Invoke(this, _recentlyPlayedMedia);
        }
    }
}
