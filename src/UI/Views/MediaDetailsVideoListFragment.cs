/*
 * Shows one media title's poster, title, type and year, rating, vote count and description above a
 * list of its video files, and raises OnFileSelected when a file is tapped. OnCreate subscribes to
 * static entity events and to the image cache, and OnDestroy removes those subscriptions. The add
 * and remove handlers ignore any sender other than the current media details and apply list
 * changes on the UI thread. Each OnResume builds a fresh, empty adapter, and SetItem then fills it
 * with the media's files sorted by name. The current media survives recreation by saving its
 * ImdbId in the bundle and looking it up again in MediaDetailsCache.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public class MediaDetailsVideoListFragment : ControlledViewFragment
    {
        /// <summary>
        /// selectedVideo is null when the tapped view is not a FileItemView or its file is not a
        /// Video.
        /// </summary>
        public delegate void FileSelectedEventHandler(MediaDetailsVideoListFragment sender, MediaDetails mediaDetails, Video selectedVideo);

        /// <summary>
        /// Null until SetItem runs or a restore finds the id in the cache. Event handlers compare
        /// senders to this object by reference.
        /// </summary>
        private MediaDetails _currentMediaDetails;

        private StatefulRecyclerView _recyclerView;

        private RecyclerView.LayoutManager _layoutManager;

        private FileItemAdapter _fileItemAdapter;

        private ImageView _imgMediaPoster;

        private TextView _txtMediaTitle;

        private TextView _txtMediaSubtitle;

        private TextView _txtMediaDescription;

        private TextView _txtMediaRating;

        private TextView _txtMediaVoteCount;

        private ImageView _imgOpenInBrowser;

        /// <summary>
        /// Holds the last filter text so each adapter created in OnResume can start with the same
        /// filter.
        /// </summary>
        private string _searchString;

        private InformDialog _informDialog;

        public event FileSelectedEventHandler OnFileSelected;

        public MediaDetailsVideoListFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Utilities.Utilities.SetupEverything(this.Activity);
            CacheUtilities.LoadupEverything();
            // The key must match the one written in OnSaveInstanceState character for character,
            // misspelling included, or the restore silently finds nothing.
            if (savedInstanceState != null && savedInstanceState.ContainsKey("MediaDetailsVideoListFragment.CurrnetMediaDetail"))
            {
                string mediaDetailsKey = savedInstanceState != null ? savedInstanceState.GetString("MediaDetailsVideoListFragment.CurrnetMediaDetail") : null;
                // If the cache no longer holds this id, the field stays null, and OnStart and
                // OnResume skip SetItem.
                this._currentMediaDetails = Utilities.Caches.MediaDetailsCache.GetInstance().Find(mediaDetailsKey);
            }
            // Removing before adding keeps exactly one subscription per handler if OnCreate runs
            // again on this instance.
            Entities.MediaDetails.OnVideosAdded -= new EventHandler<List<Entities.Video>>(this.MediaDetails_OnVideosAdded);
            Entities.MediaDetails.OnVideosRemoved -= new EventHandler<List<Entities.Video>>(this.MediaDetails_OnVideosRemoved);
            Entities.File.OnFileDeleted -= new Entities.File.FileDeletedEventHandler(this.File_OnFileDeleted);
            Entities.Directory.OnFilesDeleted -= new Entities.Directory.FilesDeletedEventHandler(this.Directory_OnFilesDeleted);
            Entities.MediaDetails.OnVideosAdded += new EventHandler<List<Entities.Video>>(this.MediaDetails_OnVideosAdded);
            Entities.MediaDetails.OnVideosRemoved += new EventHandler<List<Entities.Video>>(this.MediaDetails_OnVideosRemoved);
            Entities.File.OnFileDeleted += new Entities.File.FileDeletedEventHandler(this.File_OnFileDeleted);
            Entities.Directory.OnFilesDeleted += new Entities.Directory.FilesDeletedEventHandler(this.Directory_OnFilesDeleted);
            ImageCache.GetInstance().OnImageDownloaded -= new ImageCache.ImageDownloadedEventHandler(this.ImageCache_OnImageDownloaded);
            ImageCache.GetInstance().OnImageDownloaded += new ImageCache.ImageDownloadedEventHandler(this.ImageCache_OnImageDownloaded);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (this._currentMediaDetails != null)
            {
                // Only the id is stored, so restoring depends on MediaDetailsCache still holding
                // the object.
                outState.PutString("MediaDetailsVideoListFragment.CurrnetMediaDetail", this._currentMediaDetails?.ImdbId);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            bool isInPortraitMode = Utilities.Utilities.IsInPortraitMode(this.Context);
            // Both layouts must define every id looked up below, because the views are used later
            // without null checks.
            View view = inflater.Inflate(isInPortraitMode ? Resource.Layout.LayoutMediaDetailsVideoListFragment : Resource.Layout.LayoutMediaDetailsVideoListLandscapeFragment, container, false);
            this._recyclerView = view.FindViewById<StatefulRecyclerView>(Resource.Id.LstFileItems);
            this._imgMediaPoster = view.FindViewById<ImageView>(Resource.Id.ImgPoster);
            this._txtMediaTitle = view.FindViewById<TextView>(Resource.Id.TxtTitle);
            this._txtMediaSubtitle = view.FindViewById<TextView>(Resource.Id.TxtSubtitle);
            this._txtMediaDescription = view.FindViewById<TextView>(Resource.Id.TxtDescription);
            this._txtMediaRating = view.FindViewById<TextView>(Resource.Id.TxtRating);
            this._txtMediaVoteCount = view.FindViewById<TextView>(Resource.Id.TxtVoteCount);
            this._imgOpenInBrowser = view.FindViewById<ImageView>(Resource.Id.ImgOpenInBrowser);
            // Reuses a dialog the fragment manager already holds under either tag, so a dialog
            // restored after rotation is the one this fragment controls.
            this._informDialog = (InformDialog)this.GetPreviouslyCreatedDialog<InformDialog>();
            this._layoutManager = new LinearLayoutManager(this.Activity, LinearLayoutManager.Vertical, false);
            this._recyclerView.SetLayoutManager(this._layoutManager);
            this._imgOpenInBrowser.Click -= new EventHandler(this.ImgOpenInBrowser_OnClick);
            this._imgOpenInBrowser.Click += new EventHandler(this.ImgOpenInBrowser_OnClick);
            Utilities.Utilities.RemoveRecyclerViewAnimations(this._recyclerView);
            Utilities.Utilities.SetDefaultFormalTypeface(view);
            InteractibleViewIdentifierHelper.Instance.Register(this._imgOpenInBrowser, "Visit at IMDB");
            return view;
        }

        public override void OnDestroy()
        {
            // The events are static, so without these removals they would keep calling this
            // fragment's handlers after it is destroyed.
            base.OnDestroy();
            Entities.MediaDetails.OnVideosAdded -= new EventHandler<List<Entities.Video>>(this.MediaDetails_OnVideosAdded);
            Entities.MediaDetails.OnVideosRemoved -= new EventHandler<List<Entities.Video>>(this.MediaDetails_OnVideosRemoved);
            Entities.File.OnFileDeleted -= new Entities.File.FileDeletedEventHandler(this.File_OnFileDeleted);
            Entities.Directory.OnFilesDeleted -= new Entities.Directory.FilesDeletedEventHandler(this.Directory_OnFilesDeleted);
            ImageCache.GetInstance().OnImageDownloaded -= new ImageCache.ImageDownloadedEventHandler(this.ImageCache_OnImageDownloaded);
        }

        public override void OnStart()
        {
            base.OnStart();
            if (this._currentMediaDetails != null)
            {
                // The first time through, the adapter is still null, so only the header views are
                // filled here. OnResume repeats SetItem after it replaces the adapter.
                this.SetItem(this._currentMediaDetails);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // A new adapter is built on every resume with an empty list. Its files arrive from
            // SetItem below.
            this._fileItemAdapter = new FileItemAdapter(this.Activity, this._recyclerView, new List<File>(), Utilities.Utilities.GetDefaultFormalTypeface(), 5);
            // Reapplies the saved filter, which is null until OnSearchFilterChanged has run once.
            this._fileItemAdapter.Filter(this._searchString, true);
            this._fileItemAdapter.OnItemClick += new EventHandler<int>(this.FileItemAdapter_OnItemClick);
            this._recyclerView.SetAdapter(this._fileItemAdapter);
            if (this._currentMediaDetails != null)
            {
                this.SetItem(this._currentMediaDetails);
            }
        }

        public override void OnSearchFilterChanged(string filterText)
        {
            base.OnSearchFilterChanged(filterText);
            this._searchString = filterText;
            // The filter can change before the first OnResume has created an adapter, hence the
            // null-conditional.
            this._fileItemAdapter?.Filter(filterText, true);
        }

        /// <summary>
        /// Requires OnCreateView to have run, so the views exist, and mediaDetails must be
        /// non-null. The header is rebuilt from scratch on every call.
        /// </summary>
        public void SetItem(MediaDetails mediaDetails)
        {
            this._currentMediaDetails = mediaDetails;
            Bitmap image = ImageCache.GetInstance().Find(this._currentMediaDetails.PosterLocation);
            this._txtMediaTitle.Text = mediaDetails.Title;
            TextView subtitleView = this._txtMediaSubtitle;
            // Uses current-culture title casing; for example, a type of "movie" gives a subtitle
            // of "Movie (-)" when Year is null.
            string typeText = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(mediaDetails.Type);
            string separator = " (";
            int? year = mediaDetails.Year;
            string yearText;
            if (!year.HasValue)
            {
                yearText = (null);
            }
            else
            {
                yearText = year.GetValueOrDefault().ToString();
            }
            yearText = (yearText ?? "-");
            subtitleView.Text = typeText + separator + yearText + ")";
            this._txtMediaDescription.Text = mediaDetails.Description;
            TextView ratingView = this._txtMediaRating;
            double? rating = mediaDetails.Rating;
            string ratingText;
            if (!rating.HasValue)
            {
                ratingText = null;
            }
            else
            {
                // The default double formatting follows the current culture, so 7.5 may appear as
                // "7,5".
                ratingText = rating.GetValueOrDefault().ToString();
            }
            ratingText = (ratingText ?? "-");
            ratingView.Text = ratingText;
            this._txtMediaVoteCount.Text = " (" + mediaDetails.Votes + " votes)";
            // A cached poster stops the waiting animation and is shown at once.
            if (image != null)
            {
                this._imgMediaPoster.ClearAnimation();
                this._imgMediaPoster.SetImageBitmap(image);
            }
            else
            {
                // When the poster is not cached, the previous bitmap is cleared, a placeholder
                // background is set and the polling animation runs until
                // ImageCache_OnImageDownloaded delivers the matching image.
                Animation anim = AnimationUtils.LoadAnimation(this.Context, Resource.Animation.AnimServerPolling);
                this._imgMediaPoster.StartAnimation(anim);
                this._imgMediaPoster.SetImageBitmap(null);
                this._imgMediaPoster.SetBackgroundResource(Resource.Mipmap.VideoPlaceholder);
            }
            // Only the entries that are File instances are kept, ordered by FileName with the
            // default string comparer, and they replace the adapter's list.
            this._fileItemAdapter?.SetFiles(mediaDetails.MediaFiles.OfType<File>().OrderBy((File i) => i.FileName).ToList<File>(), true);
        }

        private void FileItemAdapter_OnItemClick(object sender, int e)
        {
            FileItemView itemView = sender as FileItemView;
            // The tapped view supplies the file, cast as Video; the media is the one currently
            // shown.
            this.OnFileSelected?.Invoke(this, this._currentMediaDetails, (itemView != null ? itemView.FileDetail : null) as Video);
        }

        private void ImageCache_OnImageDownloaded(string imageLocation, Bitmap imageObj, object context)
        {
            // Only the poster of the media currently shown is applied; downloads for any other
            // location are ignored.
            if (imageLocation != this._currentMediaDetails?.PosterLocation)
            {
                return;
            }
            // The view is touched inside RunOnUiThread, so the download event does not need to
            // fire on the UI thread.
            this.Activity.RunOnUiThread(delegate
            {
                this._imgMediaPoster.ClearAnimation();
                this._imgMediaPoster.SetImageBitmap(imageObj);
            });
        }

        private void MediaDetails_OnVideosAdded(object sender, List<Entities.Video> fileList)
        {
            // A reference comparison, so the update only applies when the sender is the exact
            // instance shown here.
            if (sender != this._currentMediaDetails)
            {
                return;
            }
            this.Activity.RunOnUiThread(delegate
            {
                foreach (Entities.Video video in fileList)
                {
                    // Videos are added one at a time, in the order of the event list, rather than
                    // re-sorted as in SetItem.
                    this._fileItemAdapter?.AddFile(video);
                }
            });
        }

        private void MediaDetails_OnVideosRemoved(object sender, List<Entities.Video> fileList)
        {
            if (sender != this._currentMediaDetails)
            {
                return;
            }
            this.Activity.RunOnUiThread(delegate
            {
                foreach (Entities.Video video in fileList)
                {
                    this._fileItemAdapter?.RemoveFile(video);
                }
            });
        }

        /// <summary>
        /// Nothing changes unless the remote delete succeeded. The adapter is not touched here;
        /// each deleted video is removed from its own media details, whichever media that is.
        /// </summary>
        private void Directory_OnFilesDeleted(Entities.Directory sender, List<Entities.File> filesDeleted, RemoteActionStatus actionStatus, long requestId)
        {
            if (actionStatus != RemoteActionStatus.Success)
            {
                return;
            }
            // A null list is treated as empty, and files that are not Video instances are skipped.
            List<Video> deletedVideos = ((filesDeleted != null) ? filesDeleted.OfType<Video>().ToList<Video>() : null);
            List<Video> list = deletedVideos ?? new List<Video>();
            foreach (Video video in list)
            {
                MediaDetails mediaDetails = video?.MediaDetails;
                if (mediaDetails != null)
                {
                    mediaDetails.RemoveVideo(video, true, null);
                }
            }
        }

        private void File_OnFileDeleted(Entities.File sender, RemoteActionStatus actionStatus, long requestId)
        {
            if (actionStatus != RemoteActionStatus.Success)
            {
                return;
            }
            // Files that are not Video instances, and videos without media details, are ignored.
            Video video = sender as Video;
            video?.MediaDetails?.RemoveVideo(video, true, null);
        }

        private void ImgOpenInBrowser_OnClick(object sender, EventArgs e)
        {
            // Opens the title's IMDb page built from ImdbId in whichever app handles VIEW intents
            // for that URL.
            Intent intent = new Intent("android.intent.action.VIEW", global::Android.Net.Uri.Parse("https://www.imdb.com/title/" + this._currentMediaDetails.ImdbId));
            this.Activity.StartActivity(intent);
        }

        public override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returns false whatever the base class returned.
            return false;
        }

        /// <summary>
        /// Only InformDialog is supported, and any other T yields null. The two tags are checked in
        /// order before a new dialog is created.
        /// </summary>
        private DialogFragment GetPreviouslyCreatedDialog<T>()
        {
            if (typeof(T) == typeof(InformDialog))
            {
                return (DialogFragment)(this.Activity.SupportFragmentManager.FindFragmentByTag("ShowInfoDialog") ?? this.Activity.SupportFragmentManager.FindFragmentByTag("ShowInformDialog") ?? new InformDialog());
            }
            return null;
        }

        public override bool OnDrawerItemSelected(ListView lstDrawer, int optionSelected)
        {
            if (optionSelected == (int)PutIoViewType.Trash)
            {
                // Settings that are not loaded count as disabled, because a null value gives
                // false.
                bool? trashEnabled = Entities.Account.AccountDetails?.AccountSettingDetails?.TrashEnabled;
                if (!trashEnabled.GetValueOrDefault())
                {
                    this._informDialog.SetMessage("Please enable the 'Move deleted files to trash' option (Put.io Website > Settings) to access this page.");
                    this._informDialog.Show(this.Activity.SupportFragmentManager, "ShowInformDialog");
                    // Returns true after showing the dialog; every other selection returns false.
                    return true;
                }
            }
            return false;
        }
    }
}
