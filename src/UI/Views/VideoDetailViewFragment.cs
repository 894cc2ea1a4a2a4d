/*
 * Shows one remote video and lets the user play, cast, download, share, rename, delete or convert
 * it, and step to the next or previous video. SetVideoFile fills the view and sends several remote
 * requests; each request id is kept in one of six RequestIdListContainer fields, and the replies
 * arrive through static entity events that the handlers filter by those ids or by the current
 * video's id before switching to the UI thread. The entity and view handlers are attached in
 * OnResume and detached in OnPause, so replies that arrive while paused are not handled. Playback
 * runs as a chain: the play button, an optional choice between the original and the converted mp4,
 * a streaming link, then a subtitle lookup, and finally a cast event or an external player intent.
 * A 5-second timer polls the mp4 conversion state until it reaches Completed or NotAvailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using StringComparison = System.StringComparison;
using Uri = Android.Net.Uri;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    /// <summary>
    /// Each request to the remote service is sent with a container, and its reply is acted on only
    /// if its id is still found there, so several fragments can share the static entity events.
    /// </summary>
    public class VideoDetailViewFragment : ControlledViewFragment
    {
        #region Events

        /// <summary>
        /// Raised with the file to show next: a cached or freshly loaded next video, or the stored
        /// previous one.
        /// </summary>
        public event EventHandler<File> OnSpecialFileSelected;
        /// <summary>
        /// Raised after the current video is deleted, with the directory to return to.
        /// </summary>
        public event EventHandler<Entities.Directory> OnParentDirectoryRequested;
        /// <summary>
        /// Raised in place of launching a local player when the main activity reports a video cast
        /// session, once the stream link and subtitles are known.
        /// </summary>
        public event VideoDetailsReceivedForCastingEventHandler OnVideoDetailsReceivedForCasting;
        /// <summary>
        /// The stream link and content type come from whichever streaming-link reply arrived,
        /// original or converted; defaultSubtitle may be null.
        /// </summary>
        public delegate void VideoDetailsReceivedForCastingEventHandler(VideoDetailViewFragment sender, Video video, string videoStreamingLink, string videoContentType, Subtitle defaultSubtitle);

        #endregion

        #region Local Variables

        /// <summary>
        /// Applied both as the subtitle indicator's background and as the conversion bar's drawable
        /// whenever a new video is set, which resets both indicators.
        /// </summary>
        private const int NeutralStatusResourceId = 2131230891;

        /// <summary>
        /// Set by the streaming-link handlers and read later by the subtitle handler, so they carry
        /// the chosen stream from one reply to the next.
        /// </summary>
        private string _videoStreamUrl;
        /// <summary>
        /// Either the video's own content type (original stream) or "video/mp4" (converted stream).
        /// </summary>
        private string _videoContentType;
        /// <summary>
        /// Null until SetVideoFile runs or a saved id is found in FileCache; most handlers read it
        /// without checking for null.
        /// </summary>
        private Video _currentVideo;
        /// <summary>
        /// Holds ids for rename, delete, share, next-file lookup and the file-details refresh made
        /// in OnResume.
        /// </summary>
        private RequestIdListContainer _fileRequestIdContainer;
        /// <summary>
        /// Holds ids for streaming links, download links, conversion start and conversion progress
        /// requests.
        /// </summary>
        private RequestIdListContainer _videoStreamRequestIdContainer;
        /// <summary>
        /// Holds only the ids of detail requests for a next video that was not in FileCache.
        /// </summary>
        private RequestIdListContainer _nextVideoRequestIdContainer;
        /// <summary>
        /// Holds media-detail request ids, sent only when the IMDb rating setting is on.
        /// </summary>
        private RequestIdListContainer _imdbRatingRequestIdContainer;
        /// <summary>
        /// Passed with the subtitle request made during playback; the subtitle handler does not
        /// look this container up.
        /// </summary>
        private RequestIdListContainer _subtitleRequestIdContainer;
        /// <summary>
        /// Holds the subtitle request made by SetVideoFile; the subtitle handler checks it with
        /// Exists, so these ids are not removed when their reply arrives.
        /// </summary>
        private RequestIdListContainer _subtitleLookupRequestIdContainer;

        private FrameLayout _layoutPreviewContainer;
        private LinearLayout _layoutFileDetailsContainer;
        private ImageView _imgPreview;
        private TextView _lblTitle;
        private LoadingButton _btnLoadingButton;
        private ProgressBar _prgMp4ConversionProgress;
        private ImageView _imgMp4ConversionProgress;
        private ImageView _imgCcAvailabilityStatus;
        private ImageView _btnDownloadFile;
        private ImageView _btnDeleteFile;
        private ImageView _btnShareFile;
        private TableLayout _tblVideoFileDetails;
        private ImageView _btnPreviousVideo;
        private ImageView _btnNextVideo;
        /// <summary>
        /// A System.Timers.Timer, so Elapsed fires on a pool thread; its handler only sends a
        /// request and touches no views.
        /// </summary>
        private System.Timers.Timer _timer;
        private LinearLayout _viewCcAvailabilityStatusBackground;
        /// <summary>
        /// Each dialog field holds an instance found by tag after recreation, or a new one, so
        /// replies to dialogs still on screen reach this fragment.
        /// </summary>
        private ConfirmDialog _confirmDialog;
        private LoadingDialog _loadingDialog;
        private InformDialog _informDialog;
        private MultiOptionDialog _multiOptionDialog;
        private InputDialog _fileNameInputDialog;
        private ShareFileDialog _shareFileDialog;
        private SelectFriendsDialog _selectFriendsDialog;
        /// <summary>
        /// Null when the host activity is not a MainActivity; the cast checks dereference it.
        /// </summary>
        private MainActivity _mainActivity;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Shared utilities and caches are loaded before the saved video id is looked up, because
        /// the lookup reads FileCache.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Utilities.Utilities.SetupEverything(Activity);
            CacheUtilities.LoadupEverything();

            if (savedInstanceState != null)
            {
                // Only the id is saved, so the video comes back only if FileCache still has it.
                if (savedInstanceState.ContainsKey("VideoDetailViewFragment.CurrentFile"))
                {
                    long currentFileId = savedInstanceState.GetLong("VideoDetailViewFragment.CurrentFile");
                    // The "as" cast yields null when the cached file is missing or is not a Video,
                    // leaving the fragment without a current video.
                    _currentVideo = FileCache.GetInstance().Find(currentFileId) as Video;
                }
            }

            // Attached here and removed in OnDestroy rather than in OnResume/OnPause, so
            // screenshots that finish downloading while paused are still applied.
            ImageCache.GetInstance().OnImageDownloaded += OnImageDownloaded;
        }
        /// <summary>
        /// Saves the current video's id and every pending request id, so replies that come back
        /// after the activity is recreated can still be matched.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (_currentVideo != null)
                outState.PutLong("VideoDetailViewFragment.CurrentFile", _currentVideo?.Id ?? long.MaxValue);
            _fileRequestIdContainer?.SaveToBundle(outState, "VideoDetailViewFragment.FileRequestIdContainer");
            _videoStreamRequestIdContainer?.SaveToBundle(outState, "VideoDetailViewFragment.VideoStreamRequestIdContainer");
            _nextVideoRequestIdContainer?.SaveToBundle(outState, "VideoDetailViewFragment.NextVideoRequestIdContainer");
            _imdbRatingRequestIdContainer?.SaveToBundle(outState, "VideoDetailViewFragment.ImdbRatingRequestIdContainer");
            _subtitleRequestIdContainer?.SaveToBundle(outState, "VideoDetailViewFragment.SubtitleRequestIdContainer");
            _subtitleLookupRequestIdContainer?.SaveToBundle(outState, "VideoDetailViewFragment.SubtitleDownloadRequestIdContainer");
        }
        /// <summary>
        /// RetainInstance keeps this object across configuration changes, but every view reference
        /// and request container is rebuilt on each call.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            RetainInstance = true;
            bool inPortraitMode = Utilities.Utilities.IsInPortraitMode(Context);
            // The portrait and landscape layouts must both define every id looked up below,
            // because the later code uses these fields without null checks apart from
            // _btnLoadingButton.
            View view = inflater.Inflate(inPortraitMode ? Resource.Layout.RootViewForVideoDetailInPortrait : Resource.Layout.RootViewForVideoDetail, container, false);

            _layoutPreviewContainer = view.FindViewById<FrameLayout>(Resource.Id.layoutPreviewContainer);
            _layoutFileDetailsContainer = view.FindViewById<LinearLayout>(Resource.Id.layoutFileDetailsContainer);
            _imgPreview = view.FindViewById<ImageView>(Resource.Id.imgPreview);
            _lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
            _btnLoadingButton = view.FindViewById<LoadingButton>(Resource.Id.btnLoadingButton);
            _prgMp4ConversionProgress = view.FindViewById<ProgressBar>(Resource.Id.prgMp4ConversionProgress);
            _imgMp4ConversionProgress = view.FindViewById<ImageView>(Resource.Id.imgMp4ConversionProgress);
            _btnDownloadFile = view.FindViewById<ImageView>(Resource.Id.btnDownloadFile);
            _btnDeleteFile = view.FindViewById<ImageView>(Resource.Id.btnDeleteFile);
            _btnShareFile = view.FindViewById<ImageView>(Resource.Id.btnShareFile);
            _tblVideoFileDetails = view.FindViewById<TableLayout>(Resource.Id.tblVideoFileDetails);
            _btnPreviousVideo = view.FindViewById<ImageView>(Resource.Id.btnPreviousVideo);
            _btnNextVideo = view.FindViewById<ImageView>(Resource.Id.btnNextVideo);
            _imgCcAvailabilityStatus = view.FindViewById<ImageView>(Resource.Id.imgCcAvailabilityStatus);
            _viewCcAvailabilityStatusBackground = view.FindViewById<LinearLayout>(Resource.Id.viewCcAvailabilityStatusBackground);

            // New containers replace any retained ones, so pending ids survive a recreation only
            // through the bundle restore at the end.
            _fileRequestIdContainer = new RequestIdListContainer();
            _videoStreamRequestIdContainer = new RequestIdListContainer();
            _nextVideoRequestIdContainer = new RequestIdListContainer();
            _imdbRatingRequestIdContainer = new RequestIdListContainer();
            _subtitleRequestIdContainer = new RequestIdListContainer();
            _subtitleLookupRequestIdContainer = new RequestIdListContainer();
            // 5000 ms gives one conversion-progress request every 5 seconds while polling.
            _timer = new System.Timers.Timer { Interval = 5000 };

            // A dialog that is already on screen under one of its known tags is reused so its
            // answer still reaches this fragment's handlers.
            _confirmDialog = (ConfirmDialog)GetPreviouslyCreatedDialog<ConfirmDialog>();
            _loadingDialog = (LoadingDialog)GetPreviouslyCreatedDialog<LoadingDialog>();
            _informDialog = (InformDialog)GetPreviouslyCreatedDialog<InformDialog>();
            _multiOptionDialog = (MultiOptionDialog)GetPreviouslyCreatedDialog<MultiOptionDialog>();
            _fileNameInputDialog = (InputDialog)GetPreviouslyCreatedDialog<InputDialog>();
            _shareFileDialog = (ShareFileDialog)GetPreviouslyCreatedDialog<ShareFileDialog>();
            _selectFriendsDialog = (SelectFriendsDialog)GetPreviouslyCreatedDialog<SelectFriendsDialog>();

            Utilities.Utilities.SetDefaultFont(view as ViewGroup);

            // The timer starts only once a video is known, in OnResume or
            // UpdateMp4ConversionStatusVisibility.
            _timer.Stop();

            // Screen metrics are read from the window manager to size the preview to the full
            // display width.
            IWindowManager windowManager = Context.GetSystemService("window").JavaCast<IWindowManager>();
            Display display = windowManager.DefaultDisplay;
            DisplayMetrics outMetrics = new DisplayMetrics();
            display.GetMetrics(outMetrics);

            // In portrait the preview gets a 16:9 box: a width of 1080 px gives 1080 * 9 / 16 =
            // 607.5, cast to a height of 607 px.
            if (inPortraitMode)
            {
                int newWidth = outMetrics.WidthPixels;
                double newHeight = (newWidth * 9) / 16d;

                _layoutPreviewContainer.LayoutParameters.Width = newWidth;
                _layoutPreviewContainer.LayoutParameters.Height = (int)newHeight;
            }

            _mainActivity = Activity as MainActivity;
            // Attached once per view creation rather than in OnResume; the handler restarts
            // playback after the unsupported-player notice.
            _informDialog.OnOkButtonPressed += InformDialog_OnOkButtonPressed;

            // Restored after the containers above are created, so the restore writes into the
            // fresh instances.
            if (savedInstanceState != null)
            {
                _fileRequestIdContainer?.RestoreFromBundle(savedInstanceState, "VideoDetailViewFragment.FileRequestIdContainer");
                _videoStreamRequestIdContainer?.RestoreFromBundle(savedInstanceState, "VideoDetailViewFragment.VideoStreamRequestIdContainer");
                _nextVideoRequestIdContainer?.RestoreFromBundle(savedInstanceState, "VideoDetailViewFragment.NextVideoRequestIdContainer");
                _imdbRatingRequestIdContainer?.RestoreFromBundle(savedInstanceState, "VideoDetailViewFragment.ImdbRatingRequestIdContainer");
                _subtitleRequestIdContainer?.RestoreFromBundle(savedInstanceState, "VideoDetailViewFragment.SubtitleRequestIdContainer");
                _subtitleLookupRequestIdContainer?.RestoreFromBundle(savedInstanceState, "VideoDetailViewFragment.SubtitleDownloadRequestIdContainer");
            }

            return view;
        }

        /// <summary>
        /// Pairs with the image-download subscription made in OnCreate.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            ImageCache.GetInstance().OnImageDownloaded -= OnImageDownloaded;
        }

        public override void OnStart()
        {
            base.OnStart();
        }
        
        /// <summary>
        /// The entity events are static, so every live instance receives every reply; the
        /// request-id and video-id checks in each handler decide which ones apply here.
        /// </summary>
        public override void OnResume()
        {
            Video.OnVideoStreamingLinkReceived += Video_OnVideoStreamingLinkReceived;
            Video.OnVideoToMp4ConversionStatusReceived += Video_OnVideoToMp4ConversionStatusReceived;
            Video.OnVideoToMp4ConversionStarted += Video_OnVideoToMp4ConversionStarted;

            Video.OnConvertedVideoStreamingLinkReceived += Video_OnConvertedVideoStreamingLinkReceived;
            Video.OnConvertedVideoDownloadLinkReceived += Video_OnConvertedVideoDownloadLinkReceived;
            Video.OnSubtitleDetailsReceived += Video_OnSubtitleDetailsReceived;

            MediaFile.OnNextFileDetailsReceived += MediaFile_OnNextFileDetailsReceived;
            Video.OnMediaDetailsReceived += VideoOnMediaDetailsReceived;

            File.OnFileRenamed += File_OnFileRenamed;
            File.OnFileDeleted += File_OnFileDeleted;
            File.OnFileDownloadLinkReceived += File_OnFileDownloadLinkReceived;
            File.OnFileSharedPublicly += File_OnFileSharedPublicly;
            File.OnFileShared += File_OnFileShared;
            File.OnFileDetailsReceived += File_OnFileDetailsReceived;

            Directory.OnFilesDeleted += Directory_OnFilesDeleted;
            
            // View and dialog handlers are attached only once the view has been inflated, which
            // _btnLoadingButton stands in for.
            if (_btnLoadingButton != null)
            {
                _btnLoadingButton.OnActionButtonPressed += BtnLoadingButton_OnActionButtonPressed;
                _imgMp4ConversionProgress.Click += ImgMp4ConversionProgress_OnClick;
                _imgCcAvailabilityStatus.Click += ImgCcAvailabilityStatus_OnClick;
                _timer.Elapsed += Timer_OnElapsed;
                _fileNameInputDialog.OnOptionSelected += FileNameInputDialog_OnOptionSelected;
                _confirmDialog.OnOptionSelected += ConfirmDialog_OnOptionSelected;
                _multiOptionDialog.OnOptionSelected += MultiOptionDialog_OnOptionSelected;
                _shareFileDialog.OnOptionSelected += ShareFileDialog_OnOptionSelected;
                _selectFriendsDialog.OnOptionSelected += SelectFriendsDialog_OnOptionSelected;

                _btnDeleteFile.Click += BtnDeleteFile_OnClick;
                _btnShareFile.Click += BtnShareFile_OnClick;
                _btnDownloadFile.Click += BtnDownloadFile_OnClick;
                _lblTitle.LongClick += LblTitle_OnLongClick;
                _btnNextVideo.Click += BtnNextVideo_OnClick;
                _btnPreviousVideo.Click += BtnPreviousVideo_OnClick;

                // Gives each interactive view a readable name in the shared helper.
                InteractibleViewIdentifierHelper.Instance.Register(_btnDeleteFile, "Delete File");
                InteractibleViewIdentifierHelper.Instance.Register(_btnDownloadFile, "Download File");
                InteractibleViewIdentifierHelper.Instance.Register(_btnShareFile, "Share File");
                InteractibleViewIdentifierHelper.Instance.Register(_btnLoadingButton, "Play/Stream Audio File");
                InteractibleViewIdentifierHelper.Instance.Register(_btnNextVideo, "Visit Next File");
                InteractibleViewIdentifierHelper.Instance.Register(_btnPreviousVideo, "Visit Previous File");
                InteractibleViewIdentifierHelper.Instance.Register(_imgMp4ConversionProgress, "Mp4 Conversion Status");
                InteractibleViewIdentifierHelper.Instance.Register(_imgCcAvailabilityStatus, "Subtitle Availability");
            }

            // On every resume the current video is shown again, which re-sends its lookups, and a
            // fresh conversion-progress and file-details request is made before polling starts.
            if (_currentVideo != null)
            {
                SetVideoFile(_currentVideo);
                _currentVideo.GetVideoConversionProgress(_videoStreamRequestIdContainer);
                _currentVideo.GetFileDetails(_fileRequestIdContainer);
                _timer.Start();
            }
            
            base.OnResume();
        }

        /// <summary>
        /// Mirrors OnResume; replies that arrive after this point are not handled until the next
        /// resume, apart from image downloads.
        /// </summary>
        public override void OnPause()
        {
            Video.OnVideoStreamingLinkReceived -= Video_OnVideoStreamingLinkReceived;
            Video.OnVideoToMp4ConversionStatusReceived -= Video_OnVideoToMp4ConversionStatusReceived;
            Video.OnVideoToMp4ConversionStarted -= Video_OnVideoToMp4ConversionStarted;

            Video.OnConvertedVideoStreamingLinkReceived -= Video_OnConvertedVideoStreamingLinkReceived;
            Video.OnConvertedVideoDownloadLinkReceived -= Video_OnConvertedVideoDownloadLinkReceived;
            Video.OnSubtitleDetailsReceived -= Video_OnSubtitleDetailsReceived;

            MediaFile.OnNextFileDetailsReceived -= MediaFile_OnNextFileDetailsReceived;
            Video.OnMediaDetailsReceived -= VideoOnMediaDetailsReceived;

            File.OnFileRenamed -= File_OnFileRenamed;
            File.OnFileDeleted -= File_OnFileDeleted;
            File.OnFileDownloadLinkReceived -= File_OnFileDownloadLinkReceived;
            File.OnFileSharedPublicly -= File_OnFileSharedPublicly;
            File.OnFileShared -= File_OnFileShared;
            File.OnFileDetailsReceived -= File_OnFileDetailsReceived;

            Directory.OnFilesDeleted -= Directory_OnFilesDeleted;

            if (_btnLoadingButton != null)
            {
                _btnLoadingButton.OnActionButtonPressed -= BtnLoadingButton_OnActionButtonPressed;
                _imgMp4ConversionProgress.Click -= ImgMp4ConversionProgress_OnClick;
                _imgCcAvailabilityStatus.Click -= ImgCcAvailabilityStatus_OnClick;
                _timer.Elapsed -= Timer_OnElapsed;
                _fileNameInputDialog.OnOptionSelected -= FileNameInputDialog_OnOptionSelected;
                _confirmDialog.OnOptionSelected -= ConfirmDialog_OnOptionSelected;
                _multiOptionDialog.OnOptionSelected -= MultiOptionDialog_OnOptionSelected;
                _shareFileDialog.OnOptionSelected -= ShareFileDialog_OnOptionSelected;
                _selectFriendsDialog.OnOptionSelected -= SelectFriendsDialog_OnOptionSelected;

                _btnDeleteFile.Click -= BtnDeleteFile_OnClick;
                _btnShareFile.Click -= BtnShareFile_OnClick;
                _btnDownloadFile.Click -= BtnDownloadFile_OnClick;
                _lblTitle.LongClick -= LblTitle_OnLongClick;
                _btnNextVideo.Click -= BtnNextVideo_OnClick;
                _btnPreviousVideo.Click -= BtnPreviousVideo_OnClick;
            }

            // Stops polling even if a conversion is still running; OnResume starts it again.
            _timer.Stop();
            
            base.OnPause();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the dialog of type T already registered under one of its known tags, checked in
        /// the order listed, or a new instance; for any other type it returns null.
        /// </summary>
        private DialogFragment GetPreviouslyCreatedDialog<T>()
        {
            if (typeof(T) == typeof(MultiOptionDialog))
            {
                // These tags must match those passed to Show elsewhere, or a recreated fragment
                // makes a second dialog instead of finding the visible one.
                return (DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("DownloadBetweenOriginalOrMp4") ??
                       Activity.SupportFragmentManager.FindFragmentByTag("StreamBetweenOriginalOrMp4") ??
                       Activity.SupportFragmentManager.FindFragmentByTag("VideoFragmentView.ShareFilesSelectReceiverType") ??
                       new MultiOptionDialog());
            }

            if (typeof(T) == typeof(ConfirmDialog))
            {
                return (DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("ShowConfirmDialog") ??
                       Activity.SupportFragmentManager.FindFragmentByTag("RemoveFiles") ??
                       Activity.SupportFragmentManager.FindFragmentByTag("ConfirmConvertToMp4") ??
                       new ConfirmDialog());
            }

            if (typeof(T) == typeof(LoadingDialog))
            {
                return (DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("VideoDetailViewFragment.ShowLoadingDialog") ??
                       new LoadingDialog());
            }

            if (typeof(T) == typeof(InformDialog))
            {
                return (DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("ShowInfoDialog") ??
                       Activity.SupportFragmentManager.FindFragmentByTag("ShowInformDialog") ??
                       Activity.SupportFragmentManager.FindFragmentByTag("VideoFragmentView.ShowDefaultInformationDialog") ??
                       Activity.SupportFragmentManager.FindFragmentByTag("VideoFragmentView.ShowUnsupportedPlayerMessage") ??
                       new InformDialog());
            }

            if (typeof(T) == typeof(InputDialog))
            {
                return (DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("RenameFileFromFileView") ??
                       new InputDialog());
            }

            if (typeof(T) == typeof(ShareFileDialog))
            {
                return (DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("ShowShareFileDialogInVideoDetailView") ??
                       new ShareFileDialog());
            }

            if (typeof(T) == typeof(SelectFriendsDialog))
            {
                return (DialogFragment)(Activity.SupportFragmentManager.FindFragmentByTag("VideoFragmentView.ShareFilesSelectReceivers") ??
                       new SelectFriendsDialog());
            }

            return null;
        }

        /// <summary>
        /// Ignored when there is no next file or the button is hidden, for example while its pop-in
        /// state is still unknown.
        /// </summary>
        private void BtnNextVideo_OnClick(object sender, EventArgs eventArgs)
        {
            if (_currentVideo.NextFile == null || _btnNextVideo.Visibility != ViewStates.Visible)
                return;

            // A cached next file is opened at once; otherwise its details are loaded first and
            // File_OnFileDetailsReceived opens it.
            Entities.File nextFile = FileCache.GetInstance().Find(_currentVideo.NextFile.Id ?? long.MaxValue);
            if (nextFile != null)
            {
                OnSpecialFileSelected?.Invoke(this, nextFile);
                return;
            }
            
            Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Getting Video Details", "Please wait while we get the next video details...", "VideoDetailViewFragment.ShowLoadingDialog");
            // A Video built only from the id serves as the target of the details request; its
            // reply comes back as the sender of File_OnFileDetailsReceived.
            Video dummyVideo = new Video(_currentVideo.NextFile.Id ?? long.MaxValue);
            dummyVideo.GetFileDetails(_nextVideoRequestIdContainer);
        }

        /// <summary>
        /// Uses the PreviousFile stored on the video, which File_OnFileDetailsReceived sets when
        /// moving forward, so no remote call is needed.
        /// </summary>
        private void BtnPreviousVideo_OnClick(object sender, EventArgs eventArgs)
        {
            if (_currentVideo.PreviousFile == null || _btnPreviousVideo.Visibility != ViewStates.Visible)
                return;

            OnSpecialFileSelected?.Invoke(this, _currentVideo.PreviousFile);
        }

        /// <summary>
        /// Reached from the "Friend(s)" choice in the receiver-type dialog; the reply is handled by
        /// File_OnFileShared.
        /// </summary>
        private void SelectFriendsDialog_OnOptionSelected(SelectFriendsDialog sender, List<Friend> selectedFriends, SelectFriendsDialog.DialogResult result)
        {
            _selectFriendsDialog.Dismiss();

            // Anything other than Ok only closes the dialog.
            if (result != SelectFriendsDialog.DialogResult.Ok)
                return;

            Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Sharing File", "Please wait while we ask Put.io to share the file you selected...", "VideoDetailViewFragment.ShowLoadingDialog");
            File.Share(_fileRequestIdContainer, new List<File>{_currentVideo}, selectedFriends.ToArray());
        }

        /// <summary>
        /// The share-by-email path; the reply is handled by File_OnFileSharedPublicly through
        /// _fileRequestIdContainer.
        /// </summary>
        private void ShareFileDialog_OnOptionSelected(object sender, ShareFileDialog.DialogResult result, string name, string message, string receiverEmailAddress)
        {
            _shareFileDialog.Dismiss();

            if (result != ShareFileDialog.DialogResult.Ok)
                return;

            Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Sharing File", "Please wait while we ask Put.io to share the file you selected...", "VideoDetailViewFragment.ShowLoadingDialog");
            _currentVideo.Share(_fileRequestIdContainer, name, message, receiverEmailAddress);
        }

        /// <summary>
        /// One dialog type serves three questions, told apart by the tag it was shown under; option
        /// 0 is the original file or a friend, option 1 the converted mp4 or an email recipient.
        /// </summary>
        private void MultiOptionDialog_OnOptionSelected(object sender, MultiOptionDialog.DialogResult result, int selectedOption, object context)
        {
            Activity?.RunOnUiThread(() =>
            {
                MultiOptionDialog multiOptionDialog = (MultiOptionDialog)sender;
                multiOptionDialog.Dismiss();

                // -1 means nothing was picked, which, like any non-Ok result, only closes the
                // dialog.
                if (selectedOption == -1 || result != MultiOptionDialog.DialogResult.Ok)
                    return;

                if (multiOptionDialog.Tag == "DownloadBetweenOriginalOrMp4")
                {
                    if (selectedOption == 0)
                    {
                        Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Creating Download Link", "Asking, Put.io for a private download link...", "VideoDetailViewFragment.ShowLoadingDialog");
                        _currentVideo.GetDownloadLink(_videoStreamRequestIdContainer);
                    }
                    else if (selectedOption == 1)
                    {
                        Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Creating Download Link", "Asking, Put.io for a private download link...", "VideoDetailViewFragment.ShowLoadingDialog");
                        _currentVideo.GetDownloadLinkForConvertedVideo(_videoStreamRequestIdContainer);
                    }
                }
                else if (multiOptionDialog.Tag == "StreamBetweenOriginalOrMp4")
                {
                    // Both stream options put the play button into its pending state; the reply
                    // handlers return it to Idle on failure, and the subtitle handler does so on
                    // success.
                    if (selectedOption == 0)
                    {
                        Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Creating Video Stream", "Asking, Put.io for a private video stream...", "VideoDetailViewFragment.ShowLoadingDialog");
                        _btnLoadingButton.SetLoadingState(LoadingButton.State.PendingAction);
                        _currentVideo.GetVideoStreamingLink(_videoStreamRequestIdContainer);
                    }
                    else if (selectedOption == 1)
                    {
                        Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Creating Video Stream", "Asking, Put.io for a private video stream...", "VideoDetailViewFragment.ShowLoadingDialog");
                        _btnLoadingButton.SetLoadingState(LoadingButton.State.PendingAction);
                        _currentVideo.GetConvertedVideoStreamingLink(_videoStreamRequestIdContainer);
                    }
                }
                else if (_multiOptionDialog.Tag == "VideoFragmentView.ShareFilesSelectReceiverType")
                {
                    if (selectedOption == 0)
                    {
                        _selectFriendsDialog.Show(Activity.SupportFragmentManager, "VideoFragmentView.ShareFilesSelectReceivers");
                    }
                    else
                    {
                        _shareFileDialog.Show(Activity.SupportFragmentManager, "ShowShareFileDialogInVideoDetailView");
                    }
                }
            });
        }

        /// <summary>
        /// Blank or whitespace-only names are dropped without a request; the reply is handled by
        /// File_OnFileRenamed.
        /// </summary>
        private void FileNameInputDialog_OnOptionSelected(object sender, InputDialog.DialogResult result, string inputText, object context)
        {
            if (_fileNameInputDialog.IsVisible)
                _fileNameInputDialog.Dismiss();

            if (result != InputDialog.DialogResult.Ok || string.IsNullOrWhiteSpace(inputText))
                return;

            Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Renaming File", "Please wait while we rename the file.", "VideoDetailViewFragment.ShowLoadingDialog");
            _currentVideo.Rename(_fileRequestIdContainer, inputText);
        }

        /// <summary>
        /// A long press shows the full name, which the title view may cut short, and opens the
        /// rename dialog filled with that name.
        /// </summary>
        private void LblTitle_OnLongClick(object sender, View.LongClickEventArgs longClickEventArgs)
        {
            Utilities.Utilities.ShowToast(Context, _currentVideo.FileName);
            _fileNameInputDialog.SetInputText(_currentVideo.FileName);
            _fileNameInputDialog.SetMessage("Enter the file name");
            _fileNameInputDialog.Show(Activity.SupportFragmentManager, "RenameFileFromFileView");
        }

        /// <summary>
        /// The id is removed before the video check, so a reply for another file still uses up its
        /// id.
        /// </summary>
        private void File_OnFileRenamed(Entities.File sender, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_fileRequestIdContainer.RemoveIfExists(requestId) || sender.Id != _currentVideo.Id)
                return;

            Activity?.RunOnUiThread(() =>
            {
                HideLoading();
                _lblTitle.Text = sender.FileName;
                // The details table is rebuilt from the renamed file so it shows the new name.
                FileDetailViewFragment.PopulateTable(sender, _tblVideoFileDetails, Context);
            });
        }

        /// <summary>
        /// Handles download links for the original file; the converted mp4 link comes through
        /// Video_OnConvertedVideoDownloadLinkReceived.
        /// </summary>
        private void File_OnFileDownloadLinkReceived(Entities.File sender, string downloadLink, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_videoStreamRequestIdContainer.RemoveIfExists(requestId))
                return;

            (sender as Video)?.MarkAsPlayed();

            Activity?.RunOnUiThread(() =>
            {
                HideLoading();

                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "Oops... Something happened while we were trying to download the file.");
                    return;
                }

                DownloadHelper.TriggerDownloadIntent(this, _informDialog, downloadLink, sender.FileName, sender.ContentType);
            });
        }

        /// <summary>
        /// The id check runs inside the UI-thread callback, unlike in most handlers, so it runs
        /// only while an Activity is attached.
        /// </summary>
        private void File_OnFileSharedPublicly(Entities.File sender, FileShareActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (!_fileRequestIdContainer.RemoveIfExists(requestId))
                    return;

                HideLoading();

                // Three outcomes are told apart: success, the public share limit, and any other
                // failure.
                if (actionStatus == FileShareActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Activity, "The file was shared successfully !");
                }
                else if (actionStatus == FileShareActionStatus.MaxSharingLimitReached)
                {
                    Utilities.Utilities.ShowToast(Activity, "We couldn't share the file because you have reached the maximum public share limit.");
                }
                else
                {
                    Utilities.Utilities.ShowToast(Activity, "Due to an issue we couldn't share the file you selected.");
                }
            });
        }

        /// <summary>
        /// Reply to sharing with friends; only success and failure are told apart.
        /// </summary>
        private void File_OnFileShared(IEnumerable<Entities.File> sender, Friend[] friends, FileShareActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (!_fileRequestIdContainer.RemoveIfExists(requestId))
                    return;

                HideLoading();

                if (actionStatus == FileShareActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Activity, "The file was shared successfully !");
                }
                else
                {
                    Utilities.Utilities.ShowToast(Activity, "Due to an issue, we couldn't share the file you selected.");
                }
            });
        }

        /// <summary>
        /// Only replies to next-video detail requests get through; this filter also covers other
        /// detail replies sent with other containers.
        /// </summary>
        private void File_OnFileDetailsReceived(Entities.File sender, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (!_nextVideoRequestIdContainer.RemoveIfExists(requestId))
                    return;

                HideLoading();

                Video video = sender as Video;
                if (video == null)
                    return;

                if (actionStatus == RemoteActionStatus.Success)
                {
                    // Linking back to the current video is what lets the previous button work on
                    // the next screen.
                    video.PreviousFile = _currentVideo;
                    OnSpecialFileSelected?.Invoke(this, sender);
                    return;
                }

                // A missing resource gets its own message; any other failure falls through to the
                // general one.
                if (actionStatus == RemoteActionStatus.ResourceNotFound)
                {
                    Utilities.Utilities.ShowToast(Activity, "We couldn't find the video. Perhaps the file was delete ?!");
                    return;
                }

                Utilities.Utilities.ShowToast(Activity, "Due to some issue, we couldn't the get video file details.");
            });
        }

        /// <summary>
        /// The suggested file name swaps the last extension for ".mp4": "movie.mkv" becomes
        /// "movie.mp4", "a.b.avi" becomes "a.b.mp4", and a name with no dot is kept as it is.
        /// </summary>
        private void Video_OnConvertedVideoDownloadLinkReceived(Entities.File sender, string downloadLink, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_videoStreamRequestIdContainer.RemoveIfExists(requestId))
                return;

            Activity?.RunOnUiThread(() =>
            {
                HideLoading();

                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "Oops... Something happened while we were trying to download the file.");
                    return;
                }

                DownloadHelper.TriggerDownloadIntent(this, _informDialog, downloadLink, sender.FileName.Contains(".") ? $"{sender.FileName.Substring(0, sender.FileName.LastIndexOf(".", StringComparison.Ordinal))}.mp4" : sender.FileName, "video/mp4");
            });
        }

        /// <summary>
        /// On success the stream is remembered as video/mp4 and the loading dialog stays open with
        /// new text while subtitles are requested; playback continues in
        /// Video_OnSubtitleDetailsReceived.
        /// </summary>
        private void Video_OnConvertedVideoStreamingLinkReceived(Video sender, string streamingLink, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_videoStreamRequestIdContainer.RemoveIfExists(requestId))
                return;

            Activity?.RunOnUiThread(() =>
            {
                if (actionStatus != RemoteActionStatus.Success)
                {
                    // On failure the play button and the loading dialog are reset here, because
                    // the subtitle step that would reset them is not reached.
                    _btnLoadingButton.SetLoadingState(LoadingButton.State.Idle);
                    HideLoading();
                    Utilities.Utilities.ShowToast(Context, "Oops... Something happened while we were trying to get the video stream. You may have to download the file manually.");
                    return;
                }

                _videoStreamUrl = streamingLink;
                _videoContentType = "video/mp4";

                _loadingDialog.SetTitle("Getting Subtitles");
                _loadingDialog.SetContent("Getting the subtitle details");
                sender.GetSubtitles(_subtitleRequestIdContainer, forceReload: false);
            });
        }

        /// <summary>
        /// Same flow as the converted stream, but the content type comes from the video itself.
        /// </summary>
        private void Video_OnVideoStreamingLinkReceived(Video sender, string streamingLink, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_videoStreamRequestIdContainer.RemoveIfExists(requestId))
                return;

            Activity?.RunOnUiThread(() =>
            {
                if (actionStatus != RemoteActionStatus.Success)
                {
                    _btnLoadingButton.SetLoadingState(LoadingButton.State.Idle);
                    HideLoading();
                    Utilities.Utilities.ShowToast(Context, "Oops... Something happened while we were trying to get the video stream. You may have to download the file manually.");
                    return;
                }

                _videoStreamUrl = streamingLink;
                _videoContentType = _currentVideo.ContentType;

                _loadingDialog.SetTitle("Getting Subtitles");
                _loadingDialog.SetContent("Getting the subtitle details");
                sender.GetSubtitles(_subtitleRequestIdContainer, forceReload: false);
            });
        }

        /// <summary>
        /// Filtered by video id rather than by playback request id: replies whose id is in the
        /// lookup container only repaint the indicator, and every other reply for this video is
        /// treated as the playback step.
        /// </summary>
        private void Video_OnSubtitleDetailsReceived(Video sender, List<Subtitle> subtitles, Subtitle defaultSubtitle, RemoteActionStatus actionStatus, long requestId)
        {
            if (sender.Id != _currentVideo?.Id)
                return;

            Activity?.RunOnUiThread(() =>
            {
                if (_subtitleLookupRequestIdContainer.Exists(requestId))
                {
                    UpdateSubtitleStatusView(subtitles);
                    return;
                }

                // From here the reply ends a playback request, so the button and loading dialog
                // are reset before either branch below.
                _btnLoadingButton.SetLoadingState(LoadingButton.State.Idle);
                HideLoading();

                // A failed subtitle lookup stops playback here; the message does not start the
                // video.
                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "Oops... Something happened while we were trying to get the subtitle details. Your video will be played without the subtitles.");
                    return;
                }

                try
                {
                    // In a cast session that supports video, the cast event is raised and no local
                    // player starts; an audio-only session shows a notice and falls through to
                    // local playback.
                    if (_mainActivity.IsInCastSession)
                    {
                        if (_mainActivity.IsInVideoCastSession)
                        {
                            OnVideoDetailsReceivedForCasting?.Invoke(this, _currentVideo, _videoStreamUrl, _videoContentType, defaultSubtitle);
                            return;
                        }

                        Utilities.Utilities.ShowToast(Context, "Looks like your Chromecast device only supports audio. The selected video will be played locally on this device.");
                    }

                    Intent intent = new Intent(Intent.ActionView);
                    intent.SetDataAndType(Uri.Parse(_videoStreamUrl), "video/*");
                    // With resume on, the saved position is passed as StartFrom * 1000, so 95.5
                    // becomes 95500; otherwise playback starts at 0.
                    if (ApplicationSettings.GetInstance().RememberCurrentPlace)
                    {
                        intent.PutExtra("from_start", false);
                        intent.PutExtra("position", (int)(_currentVideo.StartFrom.GetValueOrDefault() * 1000d));
                        intent.PutExtra("return_result", true);
                    }
                    else
                    {
                        intent.PutExtra("from_start", true);
                        intent.PutExtra("position", 0);
                    }

                    if (_currentVideo?.FileName != null)
                    {
                        intent.PutExtra("title", _currentVideo.FileName);
                        intent.PutExtra("filename", _currentVideo.FileName);
                    }

                    // For the two recognised player packages the intent names their screen
                    // activity explicitly, so the system chooser is skipped.
                    Utilities.Utilities.SupportedPlayerStatus supportedVideoPlayerStatus = Utilities.Utilities.IsUsingSupportedVideoPlayer(Context, out string packageToLink);
                    if (supportedVideoPlayerStatus == Utilities.Utilities.SupportedPlayerStatus.SupportedPlayerSet)
                    {
                        if (packageToLink == "com.mxtech.videoplayer.pro")
                        {
                            intent.SetClassName("com.mxtech.videoplayer.pro", "com.mxtech.videoplayer.ActivityScreen");
                        }
                        else if (packageToLink == "com.mxtech.videoplayer.ad")
                        {
                            intent.SetClassName("com.mxtech.videoplayer.ad", "com.mxtech.videoplayer.ad.ActivityScreen");
                        }
                    }

                    // subs, subs.name and subs.enable are parallel arrays built from the same
                    // subtitle list, so the names line up with the links by index.
                    if (subtitles != null && subtitles.Any())
                    {
                        // When no default is given, the first subtitle becomes the enabled one.
                        defaultSubtitle = defaultSubtitle ?? subtitles.First();

                        var allSubtitles = subtitles.Select(i => Uri.Parse($"https://api.put.io/v2/files/{sender.Id}/subtitles/{i.Key}?oauth_token={Utilities.Utilities.GetUserToken()}")).ToArray();
                        var enabledSubtitle = subtitles.Where(i => i.Key == defaultSubtitle?.Key).Select(i => Uri.Parse($"https://api.put.io/v2/files/{sender.Id}/subtitles/{i.Key}?oauth_token={Utilities.Utilities.GetUserToken()}")).ToArray();
                        var subtitleNames = subtitles.Select(i => i.Name).ToArray();

                        // Take(1) keeps a single enabled entry even if several subtitles share the
                        // default's key.
                        if (enabledSubtitle.Any())
                            enabledSubtitle = enabledSubtitle.ToArray().Take(1).ToArray();

                        // A local path is passed only when the default subtitle has one.
                        var subtitleLocation = defaultSubtitle?.LocalFilePath?.AbsolutePath;

                        intent.PutExtra("subs", allSubtitles);
                        intent.PutExtra("subs.enable", enabledSubtitle);
                        intent.PutExtra("subs.name", subtitleNames);

                        if (subtitleLocation != null)
                            intent.PutExtra("subtitles_location", subtitleLocation);
                    }

                    // Playback is started for a result only when resume is on and a supported
                    // player is set, because only then does the player return a position; the
                    // request code CODE_PlayUsingVideoPlayer is what the activity matches when that result comes back.
                    bool startActivityForResult = ApplicationSettings.GetInstance().RememberCurrentPlace && supportedVideoPlayerStatus == Utilities.Utilities.SupportedPlayerStatus.SupportedPlayerSet;
                    if (startActivityForResult)
                    {
                        Activity.StartActivityForResult(intent, Constants.CODE_PlayUsingVideoPlayer);
                    }
                    else
                    {
                        StartActivity(intent);
                    }
                }
                catch (ActivityNotFoundException)
                {
                    _informDialog.SetMessage("It looks like you don't have a video player installed.");
                    _informDialog.Show(Activity.SupportFragmentManager, "VideoFragmentView.ShowDefaultInformationDialog");
                }
            });
        }

        /// <summary>
        /// A null or empty list shows the error/unavailable background; any subtitle shows success.
        /// </summary>
        private void UpdateSubtitleStatusView(List<Subtitle> subtitles)
        {
            int backgroundLocation = subtitles != null && subtitles.Any() ? Resource.Drawable.round_view_success : Resource.Drawable.round_view_error_or_not_available;
            _viewCcAvailabilityStatusBackground.SetBackgroundResource(backgroundLocation);
        }

        /// <summary>
        /// Reply to the next-file lookup from SetVideoFile; it decides whether the next button is
        /// shown and refreshes the details table with the new data.
        /// </summary>
        private void MediaFile_OnNextFileDetailsReceived(MediaFile sender, NextFileDetails nextVideo, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_fileRequestIdContainer.RemoveIfExists(requestId))
                return;

            Activity?.RunOnUiThread(() =>
            {
                if (sender.Id != _currentVideo.Id)
                    return;

                ViewStates prevVisibility = _btnNextVideo.Visibility;
                // A hidden button is shrunk to 0.8 scale and 0.1 alpha first, so it can bounce to
                // full size over 500 ms if it becomes visible.
                if (prevVisibility == ViewStates.Invisible)
                {
                    _btnNextVideo.Alpha = 0.1f;
                    _btnNextVideo.ScaleX = 0.8f;
                    _btnNextVideo.ScaleY = 0.8f;
                }

                // The button is hidden when the request failed or there is no next video.
                _btnNextVideo.Visibility = actionStatus != RemoteActionStatus.Success || nextVideo == null ? ViewStates.Invisible : ViewStates.Visible;
                if (_btnNextVideo.Visibility == ViewStates.Visible)
                {
                    if (prevVisibility == ViewStates.Invisible)
                        ViewCompat.Animate(_btnNextVideo).Alpha(1).ScaleX(1).ScaleY(1).WithLayer().SetDuration(500).SetInterpolator(new BounceInterpolator()).Start();

                    FileDetailViewFragment.PopulateTable(_currentVideo, _tblVideoFileDetails, Context);
                }
            });
        }

        /// <summary>
        /// Not filtered by request id: any bulk deletion that includes the current video closes its
        /// dialogs, and on success goes back to the directory that reported it.
        /// </summary>
        private void Directory_OnFilesDeleted(Entities.Directory sender, List<Entities.File> filesDeleted, RemoteActionStatus actionStatus, long requestId)
        {
            if (_currentVideo == null || !filesDeleted.Any(i => i.Id == _currentVideo.Id))
                return;

            // Dismiss Dialog
            Activity?.RunOnUiThread(() =>
            {
                HideLoading();

                if (_confirmDialog.IsVisible)
                    _confirmDialog.Dismiss();

                if (actionStatus != RemoteActionStatus.Success)
                    return;

                OnParentDirectoryRequested?.Invoke(this, sender);
            });
        }

        /// <summary>
        /// Only the reply to this fragment's delete request for the current video is acted on.
        /// </summary>
        private void File_OnFileDeleted(Entities.File sender, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_fileRequestIdContainer.RemoveIfExists(requestId))
                return;

            if (sender.Id == _currentVideo?.Id)
            {
                Activity?.RunOnUiThread(() =>
                {
                    HideLoading();

                    if (_confirmDialog.IsVisible)
                        _confirmDialog.Dismiss();

                    if (actionStatus != RemoteActionStatus.Success)
                        Utilities.Utilities.ShowToast(Context, "Oops... Something happened while we were attempting to delete the file.");
                    else
                        OnParentDirectoryRequested?.Invoke(this, FileCache.GetInstance().Find(sender.ParentId ?? long.MaxValue) as Entities.Directory ?? new Entities.Directory(sender.ParentId ?? long.MaxValue));
                });
            }
        }
        
        /// <summary>
        /// Any exception from hiding the loading dialog is swallowed, so the calling handler goes
        /// on to its toasts and navigation.
        /// </summary>
        private void HideLoading()
        {
            try
            {
                _loadingDialog.Hide((Activity as AppCompatActivity)?.SupportFragmentManager);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The answer comes back through ConfirmDialog_OnOptionSelected under the "RemoveFiles"
        /// tag.
        /// </summary>
        private void BtnDeleteFile_OnClick(object sender, EventArgs eventArgs)
        {
            Utilities.Utilities.ShowConfirm(Activity as AppCompatActivity, _confirmDialog, "Do you want to delete this file for sure ?", "RemoveFiles");
        }

        private void BtnShareFile_OnClick(object sender, EventArgs eventArgs)
        {
            // Users with cached friends first choose the kind of receiver; others go straight to
            // the email share dialog.
            var isUserHasFriendsInPutDotIo = FriendCache.GetInstance().AvailableFriendCount > 0;

            if (isUserHasFriendsInPutDotIo)
            {
                _multiOptionDialog.SetMessage("With whom would you like to share this file ?");
                _multiOptionDialog.SetOptions(new[] { "Friend(s) from Put.io", "Someone else (by Email)" });
                _multiOptionDialog.SetSelectedOption(0);

                // The tag lookup keeps a second copy of the receiver-type dialog from opening on
                // repeated taps.
                if (Activity.SupportFragmentManager.FindFragmentByTag("VideoFragmentView.ShareFilesSelectReceiverType") == null)
                    _multiOptionDialog.Show(Activity.SupportFragmentManager, "VideoFragmentView.ShareFilesSelectReceiverType");
            }
            else
            {
                _shareFileDialog.Show(Activity.SupportFragmentManager, "ShowShareFileDialogInVideoDetailView");
            }
        }

        /// <summary>
        /// Every confirmation is closed first; only Button2 goes on, and the tag the dialog was
        /// shown under picks the action.
        /// </summary>
        private void ConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult dialogResult)
        {
            ConfirmDialog confirmDialog = (ConfirmDialog)sender;

            confirmDialog.Dismiss();
            if (dialogResult != ConfirmDialog.DialogResult.Button2)
                return;

            if (confirmDialog.Tag == "ConfirmConvertToMp4")
            {
                // Starting a conversion shows no loading dialog;
                // Video_OnVideoToMp4ConversionStarted reports the result.
                _currentVideo.ConvertToMp4(_videoStreamRequestIdContainer);
            }
            else if (confirmDialog.Tag == "RemoveFiles")
            {
                Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Deleting File", "Please wait while we delete the file for you...", "VideoDetailViewFragment.ShowLoadingDialog");
                _currentVideo.Remove(_fileRequestIdContainer);
            }
            else if (confirmDialog.Tag == "VideoFragmentView.DownloadSubtitles")
            {
                if (_currentVideo == null)
                    return;
                
                // Uses the subtitles already on the video; nothing is re-requested before the
                // download.
                var subtitles = _currentVideo.GetSubtitles();

                var subtitleDownloadLinks = subtitles.Select(i => $"https://api.put.io/v2/files/{_currentVideo.Id}/subtitles/{i.Key}?oauth_token={Utilities.Utilities.GetUserToken()}").ToArray();
                // Each file is named "[language]-name" with illegal characters removed, for
                // example language "en" and name "Movie.srt" give "[en]-Movie.srt"; all are saved
                // as text/plain in a folder named after the video.
                var subtitleFileNames = subtitles.Select(i => Utilities.Utilities.RemoveIllegalCharactersFromFileName("[" + i.Language + "]-" + i.Name)).ToArray();
                var subtitleMimeType = subtitles.Select(i => "text/plain").ToArray();

                DownloadHelper.TriggerDownloadIntent(this, _informDialog, subtitleDownloadLinks, subtitleFileNames , subtitleMimeType, Utilities.Utilities.RemoveIllegalCharactersFromFileName(_currentVideo.FileName));
            }
        }

        /// <summary>
        /// Runs on a timer pool thread and only sends a request; the reply's handler updates the
        /// views on the UI thread.
        /// </summary>
        private void Timer_OnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            _currentVideo?.GetVideoConversionProgress(_videoStreamRequestIdContainer);
        }

        /// <summary>
        /// Matched by video id, not request id; on success the bar is set to InQueue so clicks and
        /// the playback choice treat the conversion as not yet complete, and polling starts.
        /// </summary>
        private void Video_OnVideoToMp4ConversionStarted(Video sender, RemoteActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (sender.Id == _currentVideo.Id)
                {
                    if (actionStatus == RemoteActionStatus.Success)
                    {
                        _prgMp4ConversionProgress.ProgressDrawable = VersionIndependantUtils.GetDrawable(Context, Resource.Drawable.round_view_warning);
                        _prgMp4ConversionProgress.Tag = new VideoConversion { ProgressStatus = VideoConversion.Status.InQueue };
                        _timer.Start();
                    }
                    else
                    {
                        Utilities.Utilities.ShowToast(Context, "There was an issue in trying to ask Put.io to convert this file. Please try again later.");
                    }
                }
            });
        }

        /// <summary>
        /// Failed or empty status replies are dropped without changing the bar or the timer.
        /// </summary>
        private void Video_OnVideoToMp4ConversionStatusReceived(Video sender, VideoConversion conversionStatus, RemoteActionStatus actionStatus, long requestId)
        {
            if (actionStatus != RemoteActionStatus.Success || conversionStatus == null)
                return;

            Activity?.RunOnUiThread(() =>
            {
                // A late reply for a video shown before is not applied to the current one.
                if (sender.Id != _currentVideo?.Id)
                    return;

                // A missing percentage shows as 0; the status object is stored in the bar's Tag,
                // where the click, play and download handlers read it.
                _prgMp4ConversionProgress.Progress = conversionStatus.ProgressPercent ?? 0;
                _prgMp4ConversionProgress.Tag = conversionStatus;

                if (conversionStatus?.ProgressStatus != null)
                {
                    // Completed and NotAvailable are final, so polling stops; any other status
                    // shows the warning drawable and polling goes on.
                    if (conversionStatus.ProgressStatus == VideoConversion.Status.Completed || conversionStatus.ProgressStatus == VideoConversion.Status.NotAvailable)
                        _timer.Stop();

                    if (conversionStatus.ProgressStatus == VideoConversion.Status.Completed)
                    {
                        _prgMp4ConversionProgress.ProgressDrawable = VersionIndependantUtils.GetDrawable(Context, Resource.Drawable.round_view_success);
                    }
                    else if (conversionStatus.ProgressStatus == VideoConversion.Status.NotAvailable)
                    {
                        _prgMp4ConversionProgress.ProgressDrawable = VersionIndependantUtils.GetDrawable(Context, Resource.Drawable.round_view_error_or_not_available);
                    }
                    else
                    {
                        _prgMp4ConversionProgress.ProgressDrawable = VersionIndependantUtils.GetDrawable(Context, Resource.Drawable.round_view_warning);
                    }

                    if (conversionStatus.ProgressStatus != VideoConversion.Status.NotAvailable && conversionStatus.ProgressStatus != VideoConversion.Status.Completed)
                    {
                        _timer.Start();
                    }
                }
            });
        }

        /// <summary>
        /// Runs only for this fragment's media-detail requests; the table is rebuilt from the
        /// current video, which the reply is expected to have filled.
        /// </summary>
        private void VideoOnMediaDetailsReceived(long requestId, MediaDetails mediaDetails)
        {
            if (mediaDetails == null || _currentVideo == null || !_imdbRatingRequestIdContainer.RemoveIfExists(requestId))
                return;

            Activity?.RunOnUiThread(() =>
            {
                FileDetailViewFragment.PopulateTable(_currentVideo, _tblVideoFileDetails, Context);
            });
        }

        /// <summary>
        /// Picks the reaction from the last stored status: none yet, NotAvailable (offer to
        /// convert), in progress, or Completed.
        /// </summary>
        private void ImgMp4ConversionProgress_OnClick(object sender, EventArgs eventArgs)
        {
            VideoConversion conversionStatus = _prgMp4ConversionProgress.Tag as VideoConversion;

            if (conversionStatus == null || conversionStatus.ProgressStatus == null)
            {
                Utilities.Utilities.ShowToast(Context, "Please wait a while. We are still checking the status of the mp4 conversion. ");
            }
            else if (conversionStatus.ProgressStatus == VideoConversion.Status.NotAvailable)
            {
                Utilities.Utilities.ShowConfirm(Activity as AppCompatActivity, _confirmDialog, "Do you want to convert this file to MP4 ?", "ConfirmConvertToMp4");
            }
            else if (conversionStatus.ProgressStatus != VideoConversion.Status.Completed)
            {
                Utilities.Utilities.ShowToast(Context, "Please wait a while. Your file is still been converted to Mp4. ");
            }
            else
            {
                Utilities.Utilities.ShowToast(Context, "This file is available in Mp4 format. To either download or stream/play, press the corresponding button.");
            }
        }

        /// <summary>
        /// Three states: lookup not finished, no subtitles found, or an offer to download them into
        /// a folder named after the video.
        /// </summary>
        private void ImgCcAvailabilityStatus_OnClick(object sender, EventArgs e)
        {
            if (_currentVideo == null)
                return;
            
            if (!_currentVideo.DidCheckForSubtitles)
            {
                Utilities.Utilities.ShowToast(Context, "We are still waiting for the subtitle list.");
            }
            else if (!_currentVideo.GetSubtitles().Any())
            {
                Utilities.Utilities.ShowToast(Context, "Look like Put.io couldn't find any subtitles for this video.");
            }
            else
            {
                string downloadDirectory = Utilities.Utilities.RemoveIllegalCharactersFromFileName(_currentVideo.FileName);
                Java.IO.File applicationDownloadDirectory = DownloadHelper.GetApplicationDownloadDirectory(Context);

                int numberOfSubtitles = _currentVideo.GetSubtitles().Count;
                // One subtitle gets a differently worded question than several.
                string messageToShow = numberOfSubtitles > 1 ? $"We found a total of {numberOfSubtitles} subtitles. Would you like to download them ?" : $"Would you like to download the only available subtitle ?";
                messageToShow += System.Environment.NewLine + "(Subtitles will be downloaded into '" + applicationDownloadDirectory.AbsolutePath + "/" + downloadDirectory + "'.)";
                Utilities.Utilities.ShowConfirm(Activity as AppCompatActivity, _confirmDialog, messageToShow, "VideoFragmentView.DownloadSubtitles");
            }
        }

        /// <summary>
        /// A supported player clears the "notice shown" flag, so the notice can appear again after
        /// a switch to another player.
        /// </summary>
        private void BtnLoadingButton_OnActionButtonPressed(object sender, EventArgs eventArgs)
        {
            if (_currentVideo == null)
                return;

            Utilities.Utilities.SupportedPlayerStatus supportedVideoPlayerStatus = Utilities.Utilities.IsUsingSupportedVideoPlayer(Context, out string unused);
            if (supportedVideoPlayerStatus == Utilities.Utilities.SupportedPlayerStatus.SupportedPlayerSet)
            {
                ApplicationSettings.GetInstance().HasShownUnsupportedPlayerMessage = false;
                ApplicationSettings.GetInstance().Update();

                StartVideoPlaybackProcess();
            }
            else if (!ApplicationSettings.GetInstance().HasShownUnsupportedPlayerMessage && !_mainActivity.IsInCastSession)
            {
                ApplicationSettings.GetInstance().HasShownUnsupportedPlayerMessage = true;
                ApplicationSettings.GetInstance().Update();

                string message = supportedVideoPlayerStatus == Utilities.Utilities.SupportedPlayerStatus.UnsupportedPlayerSet ? 
                    $"Currently the only player that lets us embed subtitle data and the video position, is the 'MX Player'. The default player you have set is something else. You can choose to continue with this player, but you will not see any subtitles or continue where you left off." 
                    : $"Currently the only player that lets us embed subtitle data and the video position, is the 'MX Player'. Please be aware that if you continue with any other player, you won't see any subtitles or continue where you left off.";

                Utilities.Utilities.ShowInformation(Activity.SupportFragmentManager, _informDialog, message, "VideoFragmentView.ShowUnsupportedPlayerMessage");
            }
            else
            {
                StartVideoPlaybackProcess();
            }
        }

        /// <summary>
        /// The original is streamed straight away when the file is already mp4 or no finished
        /// conversion is known; otherwise the user picks between original and converted.
        /// </summary>
        private void StartVideoPlaybackProcess()
        {
            VideoConversion conversionStatus = _prgMp4ConversionProgress.Tag as VideoConversion;
            if (_currentVideo.ContentType == "video/mp4" || conversionStatus == null || conversionStatus.ProgressStatus != VideoConversion.Status.Completed)
            {
                Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Creating Video Stream", "Asking, Put.io for a private video stream...", "VideoDetailViewFragment.ShowLoadingDialog");
                _btnLoadingButton.SetLoadingState(LoadingButton.State.PendingAction);
                _currentVideo.GetVideoStreamingLink(_videoStreamRequestIdContainer);
                return;
            }

            _multiOptionDialog.SetMessage("What file should we stream ?");
            _multiOptionDialog.SetOptions(new[] { "Original File ( " + Utilities.Utilities.ToHumanReadableSize(_currentVideo.FileSize.GetValueOrDefault(), true) + " )", "Converted Mp4 File ( " + Utilities.Utilities.ToHumanReadableSize((conversionStatus?.VideoFileSize).GetValueOrDefault(), true) + " )" });

            // In a cast session the converted mp4 is preselected; otherwise the smaller file is,
            // ties going to the original, so 700 MB against 650 MB preselects option 1.
            if (_mainActivity.IsInCastSession)
                _multiOptionDialog.SetSelectedOption(1);
            else
                _multiOptionDialog.SetSelectedOption(_currentVideo.FileSize <= conversionStatus.VideoFileSize ? 0 : 1);

            _multiOptionDialog.Show(Activity.SupportFragmentManager, "StreamBetweenOriginalOrMp4");
        }

        /// <summary>
        /// Same choice as playback, with the download tag and no cast preference.
        /// </summary>
        private void BtnDownloadFile_OnClick(object sender, EventArgs eventArgs)
        {
            if (_currentVideo == null)
                return;

            VideoConversion conversionStatus = _prgMp4ConversionProgress.Tag as VideoConversion;
            if (_currentVideo.ContentType == "video/mp4" || conversionStatus == null || conversionStatus.ProgressStatus != VideoConversion.Status.Completed)
            {
                Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Creating Download Link", "Asking, Put.io for a private download link...", "VideoDetailViewFragment.ShowLoadingDialog");
                _currentVideo.GetDownloadLink(_videoStreamRequestIdContainer);
                return;
            }

            _multiOptionDialog.SetMessage("What file should we download ?");
            _multiOptionDialog.SetOptions(new[] { "Original File ( " + Utilities.Utilities.ToHumanReadableSize(_currentVideo.FileSize.GetValueOrDefault(), true) + " )", "Converted Mp4 File ( " + Utilities.Utilities.ToHumanReadableSize((conversionStatus?.VideoFileSize).GetValueOrDefault(), true) + " )" });

            _multiOptionDialog.SetSelectedOption(_currentVideo.FileSize <= conversionStatus.VideoFileSize ? 0 : 1);
            _multiOptionDialog.Show(Activity.SupportFragmentManager, "DownloadBetweenOriginalOrMp4");
        }

        /// <summary>
        /// Only the unsupported-player notice resumes playback; other notices shown through this
        /// dialog just close.
        /// </summary>
        private void InformDialog_OnOkButtonPressed(object sender, EventArgs e)
        {
            if (_informDialog.Tag == "VideoFragmentView.ShowUnsupportedPlayerMessage")
            {
                StartVideoPlaybackProcess();
            }
        }

        /// <summary>
        /// Applied only if the finished image is the current video's screenshot; the play button
        /// leaves its pending state and the preview fades from 0.1 to full alpha over 800 ms.
        /// </summary>
        private void OnImageDownloaded(string imageLocation, global::Android.Graphics.Bitmap imageObj, object context)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_currentVideo != null && _currentVideo.ScreenshotLocation == imageLocation)
                {
                    _btnLoadingButton.SetLoadingState(LoadingButton.State.Idle);
                    _imgPreview.Alpha = 0.1f;
                    _imgPreview.SetImageBitmap(imageObj);
                    ViewCompat.Animate(_imgPreview).Alpha(1).WithLayer().SetDuration(800).Start();
                }
            });
        }

        #endregion

        #region Custom Methods

        public Video GetVideoFile()
        {
            return _currentVideo;
        }

        /// <summary>
        /// Resets all indicators for the new video, then sends the next-file, subtitle and optional
        /// media-detail requests, whose replies fill them in again.
        /// </summary>
        public void SetVideoFile(Video video)
        {
            if (video == null)
                return;

            global::Android.Graphics.Bitmap imageHolder = video.ScreenshotImage;
            _currentVideo = video;
            _lblTitle.Text = _currentVideo.FileName;
            // The play button stays pending while no screenshot is cached; OnImageDownloaded sets
            // it to Idle when the image arrives.
            _btnLoadingButton.SetLoadingState(imageHolder == null ? LoadingButton.State.PendingAction : LoadingButton.State.Idle);
            _imgPreview.SetImageBitmap(imageHolder);
            _viewCcAvailabilityStatusBackground.SetBackgroundResource(NeutralStatusResourceId);
            // Clearing the Tag makes the play and download buttons treat conversion as unknown
            // until the next status reply.
            _prgMp4ConversionProgress.Tag = null;
            _prgMp4ConversionProgress.Progress = 0;
            _prgMp4ConversionProgress.ProgressDrawable = VersionIndependantUtils.GetDrawable(Context, NeutralStatusResourceId);
            _btnPreviousVideo.Visibility = video.PreviousFile == null ? ViewStates.Invisible : ViewStates.Visible;
            _btnNextVideo.Visibility = video.NextFile == null ? ViewStates.Invisible : ViewStates.Visible;
            
            // The next button is put back to full alpha in case an earlier pop-in setup left it
            // faded.
            if (_btnNextVideo.Visibility == ViewStates.Visible)
                _btnNextVideo.Alpha = 1;

            FileDetailViewFragment.PopulateTable(_currentVideo, _tblVideoFileDetails, Context);

            bool validImdbMetaData = ApplicationSettings.GetInstance().ShowImdbRatingInformation;

            _currentVideo.GetNextMediaFile(_fileRequestIdContainer);
            // Sent with the lookup container so the reply only repaints the subtitle indicator and
            // does not start playback.
            _currentVideo.GetSubtitles(_subtitleLookupRequestIdContainer, forceReload: false);

            if (validImdbMetaData)
                _currentVideo.GetMediaDetails(_imdbRatingRequestIdContainer);

            // The conversion indicator and polling are only used for files that are not already
            // mp4.
            UpdateMp4ConversionStatusVisibility(video.ContentType != "video/mp4");
        }

        private void UpdateMp4ConversionStatusVisibility(bool show)
        {
            _prgMp4ConversionProgress.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            _imgMp4ConversionProgress.Visibility = show ? ViewStates.Visible : ViewStates.Gone;

            // Showing sends an immediate progress request and starts polling; hiding stops
            // polling.
            if (show)
            {
                _currentVideo.GetVideoConversionProgress(_videoStreamRequestIdContainer);
                _timer.Start();
            }
            else
            {
                _timer.Stop();
            }
        }

        #endregion

        #region Overrides

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Permission results are also passed to DownloadHelper, which the download paths in
            // this fragment call.
            DownloadHelper.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Polling stops when the user goes back; the return value is false either way.
            _timer.Stop();
            return false;
        }
        
        public override bool OnDrawerItemSelected(ListView lstDrawer, int optionSelected)
        {
            // When drawer option 4 is picked and the account does not have trash enabled, a notice
            // is shown and true is returned; in every other case false is returned.
            if (optionSelected == 4 && Entities.Account.AccountDetails?.AccountSettingDetails?.TrashEnabled != true)
            {
                _informDialog.SetMessage("Please enable the 'Move deleted files to trash' option (Put.io Website > Settings) to access this page.");
                _informDialog.Show(Activity.SupportFragmentManager, "VideoFragmentView.ShowDefaultInformationDialog");
                return true;
            }

            return false;
        }
        
        #endregion
    }
}
