/*
 * Shows one remote file's details: a preview area, its title and a table of its attributed
 * properties, with buttons to rename, download, download-and-open, delete, share, stream audio and
 * step between audio files. Each action shows a loading dialog and starts a remote call on the
 * file entity, passing one of three request-id containers. The static result events the entities
 * raise are then filtered by request id or file id, so results meant for other screens are
 * ignored. Handlers are attached in OnResume and detached in OnPause. SetFile redraws the views,
 * and moving to another file or directory is reported through public events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Animation;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.Media.Session;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Net;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using File = Put.Io.Client.Android.Code.Classes.Entities.File;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
	/// <summary>
	/// Keeps the current file and the views bound to it. The instance is retained across
	/// configuration changes, so _currentFile survives them, while the id saved in the bundle lets
	/// OnCreate find the file again in FileCache.
	/// </summary>
	public class FileDetailViewFragment : ControlledViewFragment
	{
		/// <summary>
		/// Raised with the file the host should show next: the next or previous audio file reached
		/// with the arrow buttons.
		/// </summary>
		public event EventHandler<File> OnSpecialFileSelected;
		/// <summary>
		/// Raised with the directory to go to once the current file has been deleted, either alone
		/// or as part of a bulk deletion.
		/// </summary>
		public event EventHandler<Directory> OnParentDirectoryRequested;
		/// <summary>
		/// Raised instead of launching a local player when the main activity reports a cast
		/// session; it carries the stream link and content type.
		/// </summary>
		public event AudioDetailsReceivedForCastingEventHandler OnAudioDetailsReceivedForCasting;

		private File _currentFile;
		/// <summary>
		/// Holds ids for rename, download-link, share, delete and next-media-file requests; the
		/// rename, download, share and next-file handlers drop any event whose id is not found
		/// here.
		/// </summary>
		private RequestIdListContainer _fileRequestIdContainer;
		/// <summary>
		/// Kept apart from _fileRequestIdContainer so a download-link result can be told apart: an
		/// id found here means the file is opened after downloading.
		/// </summary>
		private RequestIdListContainer _fileDownloadAndOpenRequestIdContainer;
		/// <summary>
		/// Holds ids of detail requests for a next audio file that was not in FileCache; only
		/// File_OnFileDetailsReceived reads it.
		/// </summary>
		private RequestIdListContainer _nextAudioFileRequestIdContainer;

		//Layout Views
		private FrameLayout _layoutPreviewContainer;
		private LinearLayout _layoutFileDetailsContainer;
		private ImageView _imgPreview, _imgPattern;
		private TextView _lblPreview, _lblTitle;
		private ImageView _btnDownloadAndOpenFile, _btnDownloadFile, _btnDeleteFile, _btnShareFile;
		private TableLayout _tblVideoFileDetails;
		private LinearLayout _layoutPlayButtonContainer;
		private LoadingButton _btnLoadingButton;
		private ImageView _btnPreviousAudioFile, _btnNextAudioFile;

		//Dialogs
		private InformDialog _infoDialog;
		/// <summary>
		/// Each dialog is looked up by tag in GetPreviouslyCreatedDialog, so a dialog still shown
		/// after recreation is reused and gets its handlers again in OnResume.
		/// </summary>
		private ConfirmDialog _confirmDialog;
		private LoadingDialog _loadingDialog;
		private InputDialog _fileNameInputDialog;
		private SelectFriendsDialog _selectFriendsDialog;

		//Animations
		private ObjectAnimator _backgroundAnimator;

		//Others
		private MainActivity _mainActivity;

		/// <summary>
		/// Sets up shared utilities and caches, restores the current file from its saved id, and
		/// subscribes to image downloads until OnDestroy.
		/// </summary>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Utilities.Utilities.SetupEverything(Activity);
			CacheUtilities.LoadupEverything();

			if (savedInstanceState != null)
			{
				if (savedInstanceState.ContainsKey("FileDetailViewFragment.CurrentFile"))
				{
					// The bundle stores only the id, so the file object is taken from FileCache.
					var currentFileId = savedInstanceState.GetLong("FileDetailViewFragment.CurrentFile");
					this._currentFile = FileCache.GetInstance().Find(currentFileId);
				}
			}
			// Subscribed here rather than in OnResume, so the handler stays attached while the
			// fragment is paused.
			ImageCache.GetInstance().OnImageDownloaded += OnImageDownloaded;
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			if (this._currentFile is object)
				outState.PutLong("FileDetailViewFragment.CurrentFile", _currentFile?.Id ?? long.MaxValue);

			// Ids of requests still pending are saved so their results can be matched after
			// recreation; OnCreateView copies them into its new containers.
			this._fileDownloadAndOpenRequestIdContainer?.SaveToBundle(outState, "FileDetailViewFragment.DownloadThenOpenRequestIdContainer");
			this._fileRequestIdContainer?.SaveToBundle(outState, "FileDetailViewFragment.FileRequestIdContainer");
			this._nextAudioFileRequestIdContainer?.SaveToBundle(outState, "FileDetailViewFragment.NextAudioFileRequestIdContainer");
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Keeps this instance, and so _currentFile, across configuration changes; the views
			// are still inflated again each time.
			RetainInstance = true;

			var isScreenInPortraitMode = Utilities.Utilities.IsInPortraitMode(Context);
			// Portrait and landscape use different layouts, and only portrait forces the 16:9
			// preview size below.
			var rootView = inflater.Inflate(isScreenInPortraitMode ? Resource.Layout.fragment_file_detail_view_portrait : Resource.Layout.fragment_file_detail_view_landscape, container, false);

			this._layoutPreviewContainer = rootView.FindViewById<FrameLayout>(Resource.Id.layout_previewContainer);
			this._layoutFileDetailsContainer = rootView.FindViewById<LinearLayout>(Resource.Id.layout_fileDetailsContainer);

			this._imgPreview = rootView.FindViewById<ImageView>(Resource.Id.img_preview);
			this._imgPattern = rootView.FindViewById<ImageView>(Resource.Id.img_pattern);
			this._lblPreview = rootView.FindViewById<TextView>(Resource.Id.lbl_preview);
			this._lblTitle = rootView.FindViewById<TextView>(Resource.Id.lbl_title);
			this._btnDownloadAndOpenFile = rootView.FindViewById<ImageView>(Resource.Id.btn_downloadAndOpen);
			this._btnDownloadFile = rootView.FindViewById<ImageView>(Resource.Id.btn_downloadFile);
			this._btnDeleteFile = rootView.FindViewById<ImageView>(Resource.Id.btn_deleteFile);
			this._btnShareFile = rootView.FindViewById<ImageView>(Resource.Id.btn_shareFile);
			this._tblVideoFileDetails = rootView.FindViewById<TableLayout>(Resource.Id.tbl_videoFileDetails);
			this._layoutPlayButtonContainer = rootView.FindViewById<LinearLayout>(Resource.Id.layout_playButtonContainer);
			this._btnLoadingButton = rootView.FindViewById<LoadingButton>(Resource.Id.btn_loadingButton);
			this._btnPreviousAudioFile = rootView.FindViewById<ImageView>(Resource.Id.btn_previousAudio);
			this._btnNextAudioFile = rootView.FindViewById<ImageView>(Resource.Id.btn_nextAudio);

			// Fresh containers are made on every view creation; saved ids are restored into them
			// at the end of this method.
			this._fileDownloadAndOpenRequestIdContainer = new RequestIdListContainer();
			this._fileRequestIdContainer = new RequestIdListContainer();
			this._nextAudioFileRequestIdContainer = new RequestIdListContainer();

			// Each dialog is the instance the fragment manager still holds under a known tag, or a
			// new one.
			this._infoDialog = GetPreviouslyCreatedDialog<InformDialog>() as InformDialog;
			this._confirmDialog = GetPreviouslyCreatedDialog<ConfirmDialog>() as ConfirmDialog;
			this._loadingDialog = GetPreviouslyCreatedDialog<LoadingDialog>() as LoadingDialog;
			this._fileNameInputDialog = GetPreviouslyCreatedDialog<InputDialog>() as InputDialog;
			this._selectFriendsDialog = GetPreviouslyCreatedDialog<SelectFriendsDialog>() as SelectFriendsDialog;

			// Animates the preview background between two colours; SetFile replaces the start and
			// end values with SetIntValues before each start, and the Update handler applies each
			// interpolated value as the background.
			this._backgroundAnimator = ObjectAnimator.OfInt(_imgPreview, "background", (int)Utilities.VersionIndependantUtils.GetColor(Activity, Resource.Color.black), (int)Utilities.VersionIndependantUtils.GetColor(Activity, Resource.Color.skinColor));
			Utilities.Utilities.SetDefaultFont(rootView as ViewGroup);
			_backgroundAnimator.SetDuration(800);
			// ArgbEvaluator interpolates each colour channel separately; plain integer
			// interpolation would pass through unrelated colours.
			_backgroundAnimator.SetEvaluator(new ArgbEvaluator());
			_backgroundAnimator.Update += (sender, args) =>
			{
				var value = (int)args.Animation.AnimatedValue;
				_imgPreview.SetBackgroundColor(new Color(value));
			};

			//Make the video preview fit the screen, exactly like all the streaming services out there!
			var windowManager = Context.GetSystemService(global::Android.Content.Context.WindowService).JavaCast<IWindowManager>();
			var display = windowManager.DefaultDisplay;
			var displayMetrics = new DisplayMetrics();

			display.GetMetrics(displayMetrics);

			if (isScreenInPortraitMode)
			{
				var screenWidth = displayMetrics.WidthPixels;
				// Height is width × 9 / 16: a 1080-pixel-wide screen gives 607.5, which the cast
				// below truncates to 607.
				var proportionalHeight = (screenWidth * 9) / 16.0;
				_layoutPreviewContainer.LayoutParameters.Width = screenWidth;
				_layoutPreviewContainer.LayoutParameters.Height = (int)proportionalHeight;
			}

			// Measuring with unspecified specs fills MeasuredHeight before layout, and the preview
			// label's text size is derived from it a few lines down.
			_layoutPreviewContainer.Measure(View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
			_layoutPlayButtonContainer.Visibility = ViewStates.Invisible;
			_lblPreview.Visibility = ViewStates.Visible;

			this._mainActivity = Activity as MainActivity;

			// The placeholder text is half the measured container height in pixels: a container
			// measured at 607 pixels gives 303.5 px.
			_lblPreview.SetTextSize(ComplexUnitType.Px, _layoutPreviewContainer.MeasuredHeight / 2f);
			_btnLoadingButton.SetLoadingState(LoadingButton.State.Idle);

			if (savedInstanceState != null)
			{
				// Restores ids of requests that were pending when state was saved, under the same
				// keys OnSaveInstanceState used.
				_fileDownloadAndOpenRequestIdContainer?.RestoreFromBundle(savedInstanceState, "FileDetailViewFragment.DownloadThenOpenRequestIdContainer");
				_fileRequestIdContainer?.RestoreFromBundle(savedInstanceState, "FileDetailViewFragment.FileRequestIdContainer");
				_nextAudioFileRequestIdContainer?.RestoreFromBundle(savedInstanceState, "FileDetailViewFragment.NextAudioFileRequestIdContainer");
			}

			return rootView;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// Pairs with the subscription in OnCreate; otherwise the image cache keeps a reference
			// to this fragment and keeps calling it after destruction.
			ImageCache.GetInstance().OnImageDownloaded -= OnImageDownloaded;
		}

		public override void OnStart()
		{
			base.OnStart();
			// Redraws the views for a file restored in OnCreate or kept by the retained instance.
			if (_currentFile != null)
			{
				SetFile(_currentFile);
			}
		}

		public override void OnStop()
		{
			base.OnStop();
		}

		public override void OnResume()
		{
			base.OnResume();

			// These entity events are static, so they fire for every file and every screen; the
			// handlers filter by request id or file id. Subscribing only while resumed keeps a
			// paused fragment from reacting.
			File.OnFileRenamed += File_OnFileRenamed;
			File.OnFileDeleted += File_OnFileDeleted;
			File.OnFileDownloadLinkReceived += File_OnFileDownloadLinkReceived;
			File.OnFileShared += File_OnFileShared;
			File.OnFileDetailsReceived += File_OnFileDetailsReceived;
			Directory.OnFilesDeleted += Directory_OnFilesDeleted;
			MediaFile.OnNextFileDetailsReceived += FileOnNextFileDetailsReceived;

			// View and dialog handlers are attached only when the dialogs were set up in
			// OnCreateView; OnPause uses the same check, so every += has its matching -=.
			if (this._confirmDialog != null)
			{
				_confirmDialog.OnOptionSelected += ConfirmDialog_OnOptionSelected;
				_fileNameInputDialog.OnOptionSelected += FileNameInputDialog_OnOptionSelected;
				_selectFriendsDialog.OnOptionSelected += SelectFriendsDialog_OnOptionSelected;

				_btnDeleteFile.Click += BtnDeleteFile_OnClick;
				_btnDownloadFile.Click += BtnDownloadFile_OnClick;
				_btnDownloadAndOpenFile.Click += BtnDownloadAndOpenFile_OnClick;
				_btnShareFile.Click += BtnShareFile_OnClick;
				_lblTitle.LongClick += LblTitle_OnLongClick;
				_btnLoadingButton.OnActionButtonPressed += BtnLoadingButton_OnActionButtonPressed;
				_btnNextAudioFile.Click += BtnNextAudioFile_OnClick;
				_btnPreviousAudioFile.Click += BtnPreviousAudioFile_OnClick;

				InteractibleViewIdentifierHelper.Instance.Register(this._btnDeleteFile, "Delete File");
				InteractibleViewIdentifierHelper.Instance.Register(this._btnDownloadFile, "Download File");
				InteractibleViewIdentifierHelper.Instance.Register(this._btnDownloadAndOpenFile, "Open File");
				InteractibleViewIdentifierHelper.Instance.Register(this._btnShareFile, "Share File");
				InteractibleViewIdentifierHelper.Instance.Register(this._btnLoadingButton, "Play/Stream Audio File");
				InteractibleViewIdentifierHelper.Instance.Register(this._btnNextAudioFile, "Visit Next File");
				InteractibleViewIdentifierHelper.Instance.Register(this._btnPreviousAudioFile, "Visit Previous File");
			}

			// Runs after the subscriptions above, so the next-media-file request that SetFile
			// sends for audio files already has its result handler attached.
			if (this._currentFile is object)
			{
				this.SetFile(_currentFile);
			}
		}

		public override void OnPause()
		{
			// Mirrors OnResume; a missing -= would leave the static events holding this fragment.
			File.OnFileRenamed -= File_OnFileRenamed;
			File.OnFileDeleted -= File_OnFileDeleted;
			File.OnFileDownloadLinkReceived -= File_OnFileDownloadLinkReceived;
			File.OnFileShared -= File_OnFileShared;
			File.OnFileDetailsReceived -= File_OnFileDetailsReceived;
			Directory.OnFilesDeleted -= Directory_OnFilesDeleted;
			MediaFile.OnNextFileDetailsReceived -= FileOnNextFileDetailsReceived;

			if (this._confirmDialog != null)
			{
				_confirmDialog.OnOptionSelected -= ConfirmDialog_OnOptionSelected;
				_fileNameInputDialog.OnOptionSelected -= FileNameInputDialog_OnOptionSelected;
				_selectFriendsDialog.OnOptionSelected -= SelectFriendsDialog_OnOptionSelected;

				_btnDeleteFile.Click -= BtnDeleteFile_OnClick;
				_btnDownloadFile.Click -= BtnDownloadFile_OnClick;
				_btnDownloadAndOpenFile.Click -= BtnDownloadAndOpenFile_OnClick;
				_btnShareFile.Click -= BtnShareFile_OnClick;
				_lblTitle.LongClick -= LblTitle_OnLongClick;
				_btnLoadingButton.OnActionButtonPressed -= BtnLoadingButton_OnActionButtonPressed;
				_btnNextAudioFile.Click -= BtnNextAudioFile_OnClick;
				_btnPreviousAudioFile.Click -= BtnPreviousAudioFile_OnClick;
			}
			base.OnPause();
		}

		/// <summary>
		/// Returns the dialog the activity's fragment manager holds under one of the tags this
		/// class shows it with, or a new instance, and null for any type not listed. Callers cast
		/// with as, so a fragment found under the tag but of another type also yields null.
		/// </summary>
		private DialogFragment GetPreviouslyCreatedDialog<T>()
		{
			// ConfirmDialog checks two tags; "RemoveFiles" is the tag BtnDeleteFile_OnClick shows
			// it under.
			if (typeof(T) == typeof(ConfirmDialog))
				return Activity.SupportFragmentManager.FindFragmentByTag("ShowConfirmDialog") as DialogFragment ??
				Activity.SupportFragmentManager.FindFragmentByTag("RemoveFiles") as DialogFragment ??
				new ConfirmDialog();

			if (typeof(T) == typeof(LoadingDialog))
				return Activity.SupportFragmentManager.FindFragmentByTag("FileDetailViewFragment.ShowLoadingDialog") as DialogFragment ??
				new LoadingDialog();

			if (typeof(T) == typeof(InformDialog))
				return Activity.SupportFragmentManager.FindFragmentByTag("ShowInfoDialog") as DialogFragment ??
				Activity.SupportFragmentManager.FindFragmentByTag("ShowInformDialog") as DialogFragment ??
				new InformDialog();

			if (typeof(T) == typeof(InputDialog))
				return Activity.SupportFragmentManager.FindFragmentByTag("RenameFileFromFileView") as DialogFragment ??
				new InputDialog();

			// Uses the same tag that BtnShareFile_OnClick shows the picker with.
			if (typeof(T) == typeof(SelectFriendsDialog))
				return Activity.SupportFragmentManager.FindFragmentByTag("FileFragmentView.ShareFilesSelectReceivers") as DialogFragment ??
				new SelectFriendsDialog();
			return null;
		}

		/// <summary>
		/// Dismisses the rename dialog, ignores Cancel and blank names, and otherwise starts the
		/// remote rename, whose result comes back through File_OnFileRenamed.
		/// </summary>
		private void FileNameInputDialog_OnOptionSelected(object sender, InputDialog.DialogResult result, string inputText, object context)
		{
			if (_fileNameInputDialog.IsVisible)
				_fileNameInputDialog.Dismiss();

			// Whitespace-only input counts as no input, so a name like "   " never reaches Rename.
			if ((result == InputDialog.DialogResult.Cancel) || (string.IsNullOrWhiteSpace(inputText)))
				return;

			ShowLoadingDialog("Renaming File", "Please wait while we rename the file.");
			this._currentFile.Rename(this._fileRequestIdContainer, inputText);
		}

		/// <summary>
		/// A long press on the title shows the full name as a toast and opens the rename dialog
		/// prefilled with the current name.
		/// </summary>
		private void LblTitle_OnLongClick(object sender, View.LongClickEventArgs longClickEventArgs)
		{
			Utilities.Utilities.ShowToast(Context, _currentFile.FileName, ToastLength.Long);
			_fileNameInputDialog.SetInputText(_currentFile.FileName, InputDialog.SelectionHighlightType.Normal);
			_fileNameInputDialog.SetMessage("Enter the file name");
			// The tag matches GetPreviouslyCreatedDialog, so a dialog left open across recreation
			// is reused.
			_fileNameInputDialog.Show(Activity.SupportFragmentManager, "RenameFileFromFileView");
		}

		private void File_OnFileRenamed(File sender, RemoteActionStatus actionStatus, long requestId)
		{
			// Ignores results whose request id is not in the container, and renames of files other
			// than the current one; the file comparison runs only for ids found here.
			if (!this._fileRequestIdContainer.RemoveIfExists(requestId) ||
				sender.Id != this._currentFile.Id)
				return;

			// View updates are posted to the UI thread; with no activity attached, nothing
			// happens.
			this.Activity?.RunOnUiThread(() =>
			{
				HideLoading();
				// The title is taken from the sender even on failure, while the table is redrawn
				// only on success.
				_lblTitle.Text = sender.FileName;
				if (actionStatus != RemoteActionStatus.Success)
				{
					Utilities.Utilities.ShowToast(Context, "Oops... Something happened while we were trying to rename the file.", ToastLength.Long);
					return;
				}
				FileDetailViewFragment.PopulateTable(sender, _tblVideoFileDetails, Context);
			});
		}

		private void File_OnFileDownloadLinkReceived(File sender, string downloadLink, RemoteActionStatus actionStatus, long requestId)
		{
			var shouldOpenAfterDownloading = false;

			// Which container holds the id decides between plain download and download-then-open;
			// the open container is checked first, and an id found in neither means the request
			// did not come from here.
			if (this._fileDownloadAndOpenRequestIdContainer.RemoveIfExists(requestId))
			{
				shouldOpenAfterDownloading = true;
			}
			else if (!this._fileRequestIdContainer.RemoveIfExists(requestId))
			{
				return;
			}

			this.Activity?.RunOnUiThread(() =>
			{
				HideLoading();
				if (actionStatus != RemoteActionStatus.Success)
				{
					Utilities.Utilities.ShowToast(Context, "Oops... Something happened while we were trying to download the file.", ToastLength.Long);
					return;
				}

				// Hands the link, name, content type, info dialog and open flag to DownloadHelper,
				// which starts the download.
				Utilities.DownloadHelper.TriggerDownloadIntent(this, _infoDialog, downloadLink, sender.FileName, sender.ContentType, null, shouldOpenAfterDownloading);
			});
		}

		private void File_OnFileShared(IEnumerable<File> sender, Friend[] friends, FileShareActionStatus actionStatus, long requestId)
		{
			Activity?.RunOnUiThread(() =>
			{
				// Unlike rename and download, the id check runs inside the UI-thread callback, so
				// it happens only while an activity is attached.
				if (!this._fileRequestIdContainer.RemoveIfExists(requestId))
				{
					return;
				}

				HideLoading();

				if (actionStatus == FileShareActionStatus.Success)
				{
					Utilities.Utilities.ShowToast(Activity, "The file was shared successfully !", ToastLength.Long);
				}
				else
				{
					Utilities.Utilities.ShowToast(Activity, "Due to an issue we couldn't share the file you selected.", ToastLength.Long);
				}
			});
		}

		/// <summary>
		/// Completes the next-audio-file lookup started in BtnNextAudioFile_OnClick when that file
		/// was not in FileCache.
		/// </summary>
		private void File_OnFileDetailsReceived(File sender, RemoteActionStatus actionStatus, long requestId)
		{
			Activity?.RunOnUiThread(() =>
			{
				if (!this._nextAudioFileRequestIdContainer.RemoveIfExists(requestId))
				{
					return;
				}

				HideLoading();

				// Loading is hidden before the type check, so a non-audio result still closes the
				// dialog but goes nowhere.
				if (!(sender is AudioFile senderAudioFile)) return;

				if (actionStatus == RemoteActionStatus.Success)
				{
					// Links the fetched file back to the current one so its previous button can
					// return here, then asks the host to show it.
					senderAudioFile.PreviousFile = _currentFile as AudioFile;
					OnSpecialFileSelected?.Invoke(this, sender);
				}
				else if (actionStatus == RemoteActionStatus.ResourceNotFound)
				{
					Utilities.Utilities.ShowToast(Activity, "We couldn't find the audio file. Perhaps the file was delete ?!", ToastLength.Long);
				}
				else
				{
					Utilities.Utilities.ShowToast(Activity, "Due to some issue, we couldn't the get audio file details.", ToastLength.Long);
				}
			});
		}

		private void Directory_OnFilesDeleted(Directory sender, List<File> filesDeleted, RemoteActionStatus actionStatus, long requestId)
		{
			// Reacts to any bulk deletion that includes the current file, since there is no
			// request-id check. On success the host is sent to the directory that raised the
			// event.
			if (this._currentFile != null &&
				filesDeleted.Any(i => i.Id == this._currentFile.Id))
			{
				Activity?.RunOnUiThread(() =>
				{
					HideLoading();
					if (this._confirmDialog.IsVisible)
						this._confirmDialog.Dismiss();

					if (actionStatus != RemoteActionStatus.Success)
						return;

					OnParentDirectoryRequested?.Invoke(this, sender);
				});
			}
		}

		private void File_OnFileDeleted(File sender, RemoteActionStatus actionStatus, long requestId)
		{
			// There is no request-id check here either: any deletion of the current file closes
			// this view.
			if (sender.Id == this._currentFile?.Id)
			{
				Activity?.RunOnUiThread(() =>
				{
					HideLoading();
					if (_confirmDialog.IsVisible)
						_confirmDialog.Dismiss();

					if (actionStatus != RemoteActionStatus.Success)
					{
						Utilities.Utilities.ShowToast(Context, "Oops... Something happened while we were attempting to delete the file.", ToastLength.Long);
						return;
					}

					var fileCache = FileCache.GetInstance();
					// Prefers the cached parent directory, otherwise a Directory built from the id
					// alone; a file without ParentId gives id long.MaxValue.
					var parentDirectory = fileCache.Find(sender.ParentId ?? long.MaxValue) as Directory ??
					new Directory(sender.ParentId ?? long.MaxValue);
					OnParentDirectoryRequested?.Invoke(this, parentDirectory);
				});
			}
		}

		/// <summary>
		/// Handles the next-file lookup that SetFile sends for audio files. It shows the next
		/// button when a next file exists, and if the button was hidden it grows in from 10% alpha
		/// and 80% scale with a bounce over 500 ms.
		/// </summary>
		private void FileOnNextFileDetailsReceived(MediaFile sender, NextFileDetails nextAudioFileDetails, RemoteActionStatus actionStatus, long requestId)
		{
			if (!_fileRequestIdContainer.RemoveIfExists(requestId))
			{
				return;
			}

			Activity?.RunOnUiThread(() =>
			{
				// The file checks run on the UI thread, so they compare against _currentFile as it
				// is when the update is applied.
				if (sender.Id != this._currentFile.Id ||
					!(_currentFile is AudioFile currentAudioFile))
				{
					return;
				}

				// The old visibility decides whether to animate: a button that was already visible
				// is only refreshed.
				var visibility = _btnNextAudioFile.Visibility;

				if (visibility == ViewStates.Invisible)
				{
					// Start values are set before the button becomes visible, so it never appears
					// at full size before the animation.
					_btnNextAudioFile.Alpha = 0.1f;
					_btnNextAudioFile.ScaleX = 0.8f;
					_btnNextAudioFile.ScaleY = 0.8f;
				}

				_btnNextAudioFile.Visibility = (actionStatus == RemoteActionStatus.Success) && (nextAudioFileDetails != null)
				? ViewStates.Visible
				: ViewStates.Invisible;

				if (_btnNextAudioFile.Visibility == ViewStates.Visible)
				{
					if (visibility == ViewStates.Invisible)
					{
						ViewCompat.Animate(this._btnNextAudioFile).Alpha(1).ScaleX(1).ScaleY(1).WithLayer().SetDuration(500).SetInterpolator(new BounceInterpolator()).Start();
					}
					// The table is redrawn only when the next button ends up visible.
					FileDetailViewFragment.PopulateTable(_currentFile as AudioFile, _tblVideoFileDetails, Context);
				}
			});
		}

		private void ShowLoadingDialog(string title, string content)
		{
			// Every loading dialog uses one tag, which GetPreviouslyCreatedDialog also uses to
			// find it again.
			Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, title, content, "FileDetailViewFragment.ShowLoadingDialog");
		}

		private void ShowInformation(string messageContent, string tag = "DefaultInformationDialog")
		{
			_infoDialog.SetMessage(messageContent);
			_infoDialog.Show(Activity.SupportFragmentManager, tag);
		}

		/// <summary>
		/// Exceptions from Dismiss are swallowed, so result handlers can call this whether or not
		/// the loading dialog is showing.
		/// </summary>
		private void HideLoading()
		{
			try
			{
				_loadingDialog.Dismiss();
			}
			catch { }
		}

		/// <summary>
		/// Button2 is the affirmative choice: ConfirmDialog_OnOptionSelected acts only on Button2,
		/// which is labelled "Yes" by default.
		/// </summary>
		private void ShowConfirm(string message, string tag, string button2Text = "Yes", string button1Text = "No")
		{
			Utilities.Utilities.ShowConfirm(Activity as AppCompatActivity, _confirmDialog, message, tag, button2Text, button1Text);
		}

		private void BtnDownloadFile_OnClick(object sender, EventArgs eventArgs)
		{
			if (_currentFile == null)
				return;

			ShowLoadingDialog("Creating Download Link", "Asking, Put.io for a private download link...");
			// The result arrives in File_OnFileDownloadLinkReceived, and using the plain container
			// makes it a download without opening.
			_currentFile.GetDownloadLink(this._fileRequestIdContainer);
		}

		private void BtnDownloadAndOpenFile_OnClick(object sender, EventArgs e)
		{
			if (_currentFile == null)
				return;

			ShowLoadingDialog("Creating Download Link", "Asking, Put.io for a private download link...");
			// The open container marks this request, so the link handler opens the file once it
			// has been downloaded.
			_currentFile.GetDownloadLink(this._fileDownloadAndOpenRequestIdContainer);
		}

		private void BtnDeleteFile_OnClick(object sender, EventArgs eventArgs)
		{
			// The tag both restores the dialog after recreation and tells
			// ConfirmDialog_OnOptionSelected which action was confirmed.
			ShowConfirm("Do you want to delete this file for sure ?", "RemoveFiles", "Yes", "No");
		}

		private void BtnShareFile_OnClick(object sender, EventArgs eventArgs)
		{
			// When FriendCache has no available friends, an information dialog is shown instead of
			// the picker.
			var friendsExist = FriendCache.GetInstance().AvailableFriendCount > 0;

			if (friendsExist)
			{
				_selectFriendsDialog.Show(Activity.SupportFragmentManager, "FileFragmentView.ShareFilesSelectReceivers");

			}
			else
			{
				ShowInformation("Looks like you don't have any friends on Put.io yet. You can share videos, one at a time with anyone, though.", "DefaultInformationDialog");
			}
		}

		/// <summary>
		/// Dismisses the picker and, on Ok, shares the current file with all selected friends in
		/// one request; File_OnFileShared reports the outcome.
		/// </summary>
		private void SelectFriendsDialog_OnOptionSelected(SelectFriendsDialog sender, List<Friend> selectedFriends, SelectFriendsDialog.DialogResult result)
		{
			this._selectFriendsDialog.Dismiss();

			if (result != SelectFriendsDialog.DialogResult.Ok)
				return;

			ShowLoadingDialog("Sharing File", "Please wait while we ask Put.io to share the file you selected...");
			File.Share(this._fileRequestIdContainer, new List<File>() { this._currentFile }, selectedFriends.ToArray());
		}

		private void ConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult dialogResult)
		{
			// The sender is the dialog itself, and its Tag selects the action, so a confirm dialog
			// shown under another tag does nothing here.
			var confirmDialog = (ConfirmDialog)sender;
			confirmDialog.Dismiss();

			if (dialogResult != ConfirmDialog.DialogResult.Button2)
				return;

			if (confirmDialog.Tag == "RemoveFiles")
			{
				ShowLoadingDialog("Deleting File", "Please wait while we delete the file for you...");
				this._currentFile.Remove(this._fileRequestIdContainer);
			}
		}

		/// <summary>
		/// Streams the current audio file: to the cast session if one is active, otherwise through
		/// a view intent for an installed player.
		/// </summary>
		private void BtnLoadingButton_OnActionButtonPressed(object sender, EventArgs e)
		{
			if (this._currentFile == null)
				return;

			if (!(this._currentFile is AudioFile))
				return;

			var audioFile = (AudioFile)_currentFile;
			// The link is fetched before the try, so an exception from GetStreamLink is not caught
			// by the handler below.
			var audioFileStreamLink = audioFile.GetStreamLink();
			try
			{
				if (this._mainActivity.IsInCastSession)
				{
					this.OnAudioDetailsReceivedForCasting?.Invoke(this, _currentFile, audioFileStreamLink, _currentFile.ContentType);
				}
				else
				{
					var videoIntent = new Intent(Intent.ActionView);
					videoIntent.SetDataAndType(global::Android.Net.Uri.Parse(audioFileStreamLink), "audio/*");

					if (ApplicationSettings.GetInstance().RememberCurrentPlaceForAudioFiles)
					{
						videoIntent.PutExtra("from_start", false);
						// StartFrom is multiplied by 1000 and truncated for the position extra:
						// 95.5 gives 95500, and a missing value gives 0.
						videoIntent.PutExtra("position", (int)(audioFile.StartFrom.GetValueOrDefault() * 1000d));
						videoIntent.PutExtra("return_result", true);
					}
					else
					{
						videoIntent.PutExtra("from_start", true);
						videoIntent.PutExtra("position", 0);
					}

					// The name goes into three title extras under different keys, so a player
					// reading any one of them finds it.
					if (_currentFile?.FileName != null)
					{
						videoIntent.PutExtra("android.intent.extra.title", _currentFile.FileName);
						videoIntent.PutExtra("title", _currentFile.FileName);
						videoIntent.PutExtra("filename", _currentFile.FileName);
					}

					var supportedPlayerStatus = Utilities.Utilities.IsUsingSupportedVideoPlayer(Context, out string usingPlayerPackage);

					// When a supported player is set, the intent is pinned to that player's screen
					// activity for the two known package names; any other package keeps the
					// implicit intent.
					if (supportedPlayerStatus == Utilities.Utilities.SupportedPlayerStatus.SupportedPlayerSet)
					{
						if (usingPlayerPackage == "com.mxtech.videoplayer.pro")
						{
							videoIntent.SetClassName("com.mxtech.videoplayer.pro", "com.mxtech.videoplayer.ActivityScreen");
						}
						else if (usingPlayerPackage == "com.mxtech.videoplayer.ad")
						{
							videoIntent.SetClassName("com.mxtech.videoplayer.ad", "com.mxtech.videoplayer.ad.ActivityScreen");
						}
					}

					// A result is requested only when resume positions are remembered and a
					// supported player is set; otherwise the intent is just started.
					var needResultBackFromPlayer = ApplicationSettings.GetInstance().RememberCurrentPlaceForAudioFiles &&
					(supportedPlayerStatus == Utilities.Utilities.SupportedPlayerStatus.SupportedPlayerSet);

					if (needResultBackFromPlayer)
					{
						// The request is started on the activity, so the result with code CODE_PlayUsingVideoPlayer is
						// delivered to the activity rather than to this fragment.
						this.Activity.StartActivityForResult(videoIntent, Constants.CODE_PlayUsingVideoPlayer);
					}
					else
					{
						StartActivity(videoIntent);
					}
				}
			}
			catch (ActivityNotFoundException)
			{
				_infoDialog.SetMessage("It looks like you don't have a video player installed.");
				_infoDialog.Show(Activity.SupportFragmentManager, "VideoFragmentView.ShowDefaultInformationDialog");
			}

		}

		private void BtnNextAudioFile_OnClick(object sender, EventArgs e)
		{
			if (this._currentFile == null)
				return;

			if (!(this._currentFile is AudioFile currentAudioFile))
				return;

			var nextFile = currentAudioFile.NextFile;

			// Needs both a known next file and a visible button, so a tap while a refresh has
			// hidden the button does nothing.
			if ((nextFile == null) || _btnNextAudioFile.Visibility != ViewStates.Visible)
				return;

			var fileCache = FileCache.GetInstance();
			// A cached file is shown right away; otherwise its details are fetched, and
			// File_OnFileDetailsReceived finishes the navigation.
			if (fileCache.Find(nextFile.Id ?? long.MaxValue) is File @file)
			{
				OnSpecialFileSelected?.Invoke(this, @file);
				return;
			}

			Utilities.Utilities.ShowLoadingDialog(Activity as AppCompatActivity, _loadingDialog, "Getting Audio Files Details", "Please wait while we get the next audio file details...", "FileDetailViewFragment.ShowLoadingDialog");

			// A bare AudioFile built from the id serves only as the target of the details request.
			var nextAudioFile = new AudioFile(nextFile.Id ?? long.MaxValue);
			nextAudioFile.GetFileDetails(this._nextAudioFileRequestIdContainer);
		}

		private void BtnPreviousAudioFile_OnClick(object sender, EventArgs e)
		{
			if (this._currentFile == null)
				return;

			if (!(this._currentFile is AudioFile currentAudioFile))
				return;

			// PreviousFile is set in File_OnFileDetailsReceived when moving forward, so this
			// button walks back only along that chain.
			if (!(currentAudioFile.PreviousFile is File previousAudioFile) ||
				_btnPreviousAudioFile.Visibility != ViewStates.Visible)
				return;

			OnSpecialFileSelected?.Invoke(this, previousAudioFile);
		}

		/// <summary>
		/// Applies a downloaded screenshot only when its location matches the current file's. It
		/// hides the placeholder label and play button and fades the image in from 10% alpha over
		/// 800 ms.
		/// </summary>
		private void OnImageDownloaded(string imageLocation, Bitmap imageObj, object context)
		{
			Activity?.RunOnUiThread(() =>
			{
				if (this._currentFile != null && this._currentFile.ScreenshotLocation == imageLocation)
				{
					this._lblPreview.Visibility = ViewStates.Invisible;
					_layoutPlayButtonContainer.Visibility = ViewStates.Invisible;

					this._imgPreview.Alpha = 0.1f;
					this._imgPreview.SetImageBitmap(imageObj);
					ViewCompat.Animate(this._imgPreview).Alpha(1).WithLayer().SetDuration(800).Start();
				}
			});
		}

		public File GetFile() { return this._currentFile; }
		/// <summary>
		/// Redraws every part of the view for the given file; null is ignored and the previous file
		/// stays shown.
		/// </summary>
		public void SetFile(File @file)
		{
			if (@file == null)
				return;

			this._currentFile = file;

			// This bitmap is set on the preview below even when it is null, which clears the
			// previous file's image.
			Bitmap _imgScreenshot = _currentFile.ScreenshotImage;
			_lblTitle.Text = _currentFile.FileName;

			_layoutPlayButtonContainer.Visibility = ViewStates.Invisible;
			_lblPreview.Visibility = ViewStates.Invisible;

			// A file with no screenshot location gets a background animated from the skin colour
			// to a colour derived from the file, plus a pattern overlay; a file with a location
			// gets black.
			if (_currentFile.ScreenshotLocation == null)
			{
				var pictureColor = Utilities.Utilities.ColorFromFile(@file);
				this._imgPreview.SetBackgroundColor(Color.Black);
				this._backgroundAnimator.SetIntValues((int)Utilities.VersionIndependantUtils.GetColor(Activity, Resource.Color.skinColor), (int)pictureColor);
				this._backgroundAnimator.Start();
				_imgPattern.SetBackgroundResource(Resource.Drawable.xml_white_pattern);
			}
			else
			{
				this._imgPreview.SetBackgroundColor(Color.Black);
				this._imgPattern.SetBackgroundColor(Color.Transparent);
			}

			this._imgPreview.SetImageBitmap(_imgScreenshot);
			if (_currentFile.ScreenshotLocation != null)
			{
				// With a location but no bitmap yet, a ". . ." placeholder shows until
				// OnImageDownloaded delivers the image.
				this._lblPreview.Visibility = _currentFile.ScreenshotImage == null ? ViewStates.Visible : ViewStates.Invisible;
				_lblPreview.Text = ". . .";
			}
			else
			{
				// Chooses an icon glyph by type, and a missing type counts as Unknown. Audio shows
				// the play button instead of the label; an unlisted type only makes the label
				// visible with whatever text it already had.
				var fileType = @file.TypeOfFile ?? FileType.Unknown;
				if ((fileType == FileType.Archive) || (fileType == FileType.Pdf))
				{
					Utilities.Utilities.SetTypeface(_lblPreview, Utilities.Utilities.GetIconFontTypeface1());
					_lblPreview.Text = Utilities.Utilities.GetContext().GetString(Resource.String.materialdesignicons_material_icon_3);
					this._lblPreview.Visibility = ViewStates.Visible;
				}
				else if ((fileType == FileType.Unknown) || (fileType == FileType.Text))
				{
					Utilities.Utilities.SetTypeface(_lblPreview, Utilities.Utilities.GetIconFontTypeface2());
					_lblPreview.Text = Utilities.Utilities.GetContext().GetString(Resource.String.fontawesome_solid_webfont_10_2);
					this._lblPreview.Visibility = ViewStates.Visible;
				}
				else if (fileType == FileType.Audio)
				{
					Utilities.Utilities.SetTypeface(_lblPreview, Utilities.Utilities.GetIconFontTypeface1());
					_lblPreview.Text = Utilities.Utilities.GetContext().GetString(Resource.String.materialdesignicons_material_icon_1);
					_layoutPlayButtonContainer.Visibility = ViewStates.Visible;
				}
				else if (fileType == FileType.Folder)
				{
					Utilities.Utilities.SetTypeface(_lblPreview, Utilities.Utilities.GetIconFontTypeface1());
					_lblPreview.Text = Utilities.Utilities.GetContext().GetString(Resource.String.materialdesignicons_material_icon_6);
					this._lblPreview.Visibility = ViewStates.Visible;
				}
				else
				{
					this._lblPreview.Visibility = ViewStates.Visible;
				}
			}

			var isAudioFile = this._currentFile as AudioFile;
			if (isAudioFile != null)
			{
				// Audio files hide download-and-open and show each arrow only for a known
				// neighbour; the next arrow is then updated by a fresh request.
				this._btnDownloadAndOpenFile.Visibility = ViewStates.Gone;
				this._btnPreviousAudioFile.Visibility = isAudioFile.PreviousFile == null ? ViewStates.Invisible : ViewStates.Visible;
				this._btnNextAudioFile.Visibility = isAudioFile.NextFile == null ? ViewStates.Invisible : ViewStates.Visible;

				// always get an updated next file if exists
				isAudioFile.GetNextMediaFile(this._fileRequestIdContainer);
			}
			else
			{
				_btnDownloadAndOpenFile.Visibility = ViewStates.Visible;
			}

			PopulateTable(this._currentFile, this._tblVideoFileDetails, Context);
		}

		/// <summary>
		/// Fills the table with every property of obj's runtime type that carries
		/// ItemInformationDialogVisibleField, reusing existing rows. Properties marked ShowOnNull
		/// always get a row, and the others only when their value is non-null.
		/// </summary>
		public static void PopulateTable(object obj, TableLayout tableLayout, Context context)
		{
			var allFilteredProperties = obj.GetType().GetProperties()
				.Where((i) => i.GetCustomAttributes<ItemInformationDialogVisibleField>().Any()).ToList();

			// Rows beyond the number of ShowOnNull properties are removed first. For example, with
			// 3 ShowOnNull properties, 6 existing rows and 2 other non-null values, 3 rows remain,
			// all are reused, and 2 new rows are appended.
			var minimumNumberOfChildFieldToShow = allFilteredProperties.Count(i => i.GetCustomAttributes<ItemInformationDialogVisibleField>().First().ShowOnNull);

			if (minimumNumberOfChildFieldToShow < tableLayout.ChildCount)
			{
				// remove additional children
				for (var i = minimumNumberOfChildFieldToShow; i < tableLayout.ChildCount;)
					tableLayout.RemoveViewAt(i);
			};

			var currentAddedFields = 0;
			for (var i = 0; i < allFilteredProperties.Count; i++)
			{
				var property = allFilteredProperties[i];
				// Only the first attribute instance is used when several are applied.
				var customAttribute = property.GetCustomAttributes<ItemInformationDialogVisibleField>().First();
				var name = customAttribute.DisplayName;
				var value = property.GetValue(obj);
				var showNull = customAttribute.ShowOnNull;

				if (!(showNull || (value != null)))
					continue;

				TableRow fieldRow = null;
				if (currentAddedFields < tableLayout.ChildCount)
				{
					fieldRow = (TableRow)tableLayout.GetChildAt(currentAddedFields);
				}
				else
				{
					fieldRow = (TableRow)LayoutInflater.From(tableLayout.Context).Inflate(Resource.Layout.layout_two_column_table_row, null);
					tableLayout.AddView(fieldRow);
				}

				var iconView = fieldRow.FindViewById<ImageView>(Resource.Id.img_fileImage);
				var lblKeyName = fieldRow.FindViewById<TextView>(Resource.Id.lbl_keyName);
				var lblKeyValue = fieldRow.FindViewById<TextView>(Resource.Id.lbl_keyValue);
				var imgYesNo = fieldRow.FindViewById<AppCompatCheckBox>(Resource.Id.img_yesNo);
				var imgCopy = fieldRow.FindViewById<ImageView>(Resource.Id.img_copy);
				// SetField fills the icon, value text, yes/no box and copy icon from the
				// property's value; the lines after it restyle the row for this table.
				ItemInformationDialog.SetField(iconView, lblKeyValue, imgYesNo, imgCopy, obj.GetType(), property, value);
				lblKeyName.Text = name + " ";
				imgYesNo.Enabled = false;
				imgYesNo.SupportButtonTintList = Utilities.VersionIndependantUtils.GetColorStateList(tableLayout.Context, Resource.Color.skinColor);
				iconView.Visibility = ViewStates.Visible;
				lblKeyName.SetTextSize(ComplexUnitType.Dip, 15);
				lblKeyValue.SetTextSize(ComplexUnitType.Dip, 15);
				imgYesNo.SetTextSize(ComplexUnitType.Dip, 15);
				fieldRow.SetPadding(0, 10, 0, 10);
				lblKeyValue.Ellipsize = TextUtils.TruncateAt.Marquee;
				// A repeat limit of -1 makes the marquee scroll without end.
				lblKeyValue.SetMarqueeRepeatLimit(-1);
				// Long-pressing a value shows its full text as a toast.
				lblKeyValue.LongClick += (sender, args) => { Utilities.Utilities.ShowToast(context, (sender as TextView)?.Text ?? "", ToastLength.Short); };
				currentAddedFields++;
			}
			Utilities.Utilities.SetDefaultFont(tableLayout);

		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			// Forwards permission results to DownloadHelper, which starts this fragment's
			// downloads.
			DownloadHelper.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		/// <summary>
		/// Returns false whatever the base call returns.
		/// </summary>
		public override bool OnBackButtonPressed()
		{
			base.OnBackButtonPressed();
			return false;
		}

		public override bool OnDrawerItemSelected(ListView lstDrawer, int optionSelected)
		{
			base.OnDrawerItemSelected(lstDrawer, optionSelected);

			// For drawer option 4 the account's trash setting must be on, and missing account
			// details count as off; true is returned only when the selection was blocked with the
			// information dialog.
			if (optionSelected == 4)
			{
				if (!(Account.AccountDetails?.AccountSettingDetails?.TrashEnabled ?? false))
				{
					this.ShowInformation("Please enable the 'Move deleted files to trash' option (Put.io Website > Settings) to access this page.");
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Signature of OnAudioDetailsReceivedForCasting: the sending fragment, the audio file, its
		/// stream link and its content type.
		/// </summary>
		public delegate void AudioDetailsReceivedForCastingEventHandler(FileDetailViewFragment sender, File audioFile, string streamLink, string contentType);
	}
}
