/*
 * Shows a dialog that gathers download links for a set of put.io files and lists each one with a
 * progress bar, its link or a failure note. Plain files get their link at once. Folders, or the
 * whole selection as one archive, are requested as zips through the static Entities.Zip events. A
 * 3-second timer then polls the zip details until each zip reports a URL. All progress lives in
 * _downloadDetailsPerRequestId, keyed by request id, which PopulateTable renders and the Bundle
 * methods save and restore across recreation. SetDownloads may be called before the view exists;
 * OnResume starts the requests once the table is inflated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Humanizer;
using Java.Lang;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Activities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

using Exception = System.Exception;
using Math = System.Math;
using StringComparison = System.StringComparison;
using Timer = System.Timers.Timer;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class DownloadLinksDialog : CustomDialogFragment
    {
        #region Fields

        /// <summary>
        /// True while zip polling should run. OnStop and OnCancel stop the timer but leave this
        /// set, so OnResume can restart polling.
        /// </summary>
        private bool _isTimerStarted;
        private string _strDialogTitle;
        private File[] _filesToDownload;
        private DownloadMethod _fileDownloadMethod;

        /// <summary>
        /// One entry per table row. Zip rows are keyed by the request id that the zip callbacks
        /// carry, so a callback finds its row directly.
        /// </summary>
        private Dictionary<long, DownloadLinkRequest> _downloadDetailsPerRequestId = new Dictionary<long, DownloadLinkRequest>();

        /// <summary>
        /// Set once SetDownloads has issued requests, so resuming or calling SetDownloads again
        /// does not issue duplicate zip requests.
        /// </summary>
        private bool _hasStartedRequesting;

        /// <summary>
        /// int.MinValue means no size was requested; SetSize stores a size here when it is called
        /// before the view exists.
        /// </summary>
        private int _height = int.MinValue;
        private int _width = int.MinValue;

        #endregion

        #region Views & Layouts

        private Button _btnClose;
        private Button _btnCopyAllToClipboard;
        private View _mainView;
        /// <summary>
        /// Zip-creation requests still awaiting Zip_OnZipCreated.
        /// </summary>
        private RequestIdListContainer _pendingRequestIds;
        /// <summary>
        /// Zip-details poll requests issued by Timer_Elapsed; only their replies are handled.
        /// </summary>
        private RequestIdListContainer _zipStatusRequestIds;

        private TableLayout _tblDownloadableItemDetails;
        private TextView _lblDialogTitle;
        private Timer _timer;
        private LinearLayout _layoutDownloadLinkDialogContainer;

        #endregion

        public enum DownloadMethod
        {
            Individual,
            SingleArchive
        }

        /// <summary>
        /// Restores state saved by OnSaveInstanceState. On Android this runs after OnCreateView, so
        /// the values restored here replace the defaults set there (for example
        /// _hasStartedRequesting = false).
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_slide_up_down_window_animation;

            if (savedInstanceState == null)
                return;

            if (savedInstanceState.ContainsKey("DownloadLinkDialog.Title"))
                _strDialogTitle = savedInstanceState.GetString("DownloadLinkDialog.Title");

            // Ids are resolved back through FileCache; ids it no longer finds are dropped,
            // including the long.MaxValue placeholder saved for files without an Id.
            if (savedInstanceState.ContainsKey("DownloadLinkDialog.FilesToDownload"))
                _filesToDownload = savedInstanceState.GetLongArray("DownloadLinkDialog.FilesToDownload").Select((i) => FileCache.GetInstance().Find(i)).Where((i) => i != null).ToArray();
            if (savedInstanceState.ContainsKey("DownloadLinkDialog.FileDownloadMethod"))
                _fileDownloadMethod = (DownloadMethod)savedInstanceState.GetInt("DownloadLinkDialog.FileDownloadMethod");
            if (savedInstanceState.ContainsKey("DownloadLinkDialog.HasStartedRequesting"))
                _hasStartedRequesting = savedInstanceState.GetBoolean("DownloadLinkDialog.HasStartedRequesting");
            if (savedInstanceState.ContainsKey("DownloadLinkDialog.HasTimerStarted"))
                _isTimerStarted = savedInstanceState.GetBoolean("DownloadLinkDialog.HasTimerStarted");

            _pendingRequestIds.RestoreFromBundle(savedInstanceState, "PendingDownloadLinks");

            // Each saved request is found by a key made of this prefix plus a numeric id; the
            // remainder after the prefix must parse as a long or long.Parse throws.
            IEnumerable<string> fileNamePerFileIdKeys = savedInstanceState.KeySet().Where((i) => i.StartsWith("DownloadLinkDialog.FileNamePerFileCollection", StringComparison.Ordinal));

            foreach (string key in fileNamePerFileIdKeys)
            {
                long fileId = long.Parse(key.Replace("DownloadLinkDialog.FileNamePerFileCollection.", ""));

                DownloadLinkRequest downloadLinkRequest = new DownloadLinkRequest(fileId);
                downloadLinkRequest.RestoreFromBundle(savedInstanceState);

                _downloadDetailsPerRequestId.Add(downloadLinkRequest.DownloadRequestId, downloadLinkRequest);
            }
        }

        /// <summary>
        /// Inflates the layout, creates fresh request containers and the timer, and subscribes to
        /// the static zip events that OnDestroyView unsubscribes.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            _mainView = inflater.Inflate(Resource.Layout.DownloadLinksDialogFragment, container, false);

            _lblDialogTitle = _mainView.FindViewById<TextView>(Resource.Id.lblDownloadLinksDialogTitle);
            _btnClose = _mainView.FindViewById<Button>(Resource.Id.btnDownloadLinksDialogClose);
            _btnCopyAllToClipboard = _mainView.FindViewById<Button>(Resource.Id.btnCopyAllDownloadLinksToClipboard);
            _tblDownloadableItemDetails = _mainView.FindViewById<TableLayout>(Resource.Id.tblLinksAndProgressBars);
            _layoutDownloadLinkDialogContainer = _mainView.FindViewById<LinearLayout>(Resource.Id.layoutDownloadLinkDialogParent);

            Utilities.Utilities.SetTypeface(_layoutDownloadLinkDialogContainer, Utilities.Utilities.GetDefaultTypeface());

            _pendingRequestIds = new RequestIdListContainer();
            _zipStatusRequestIds = new RequestIdListContainer();

            // System.Timers.Timer raises Elapsed on a thread-pool thread every 3000 ms, not on the
            // UI thread.
            _timer = new Timer(3000);
            _hasStartedRequesting = false;

            // Uses a title stored by SetMessage before the view existed, if any.
            _lblDialogTitle.Text = _strDialogTitle ?? "Download Link(s)";
            _btnClose.Text = "CLOSE";
            // Stays disabled until PopulateTable finds at least one link.
            _btnCopyAllToClipboard.Enabled = false;

            // Applies a size stored by an earlier SetSize call made before the view was inflated.
            if (_width != int.MinValue && _height != int.MinValue)
            {
                SetSize(_width, _height);
            }

            _timer.Elapsed += Timer_Elapsed;

            _btnClose.Click += (object sender, EventArgs args) =>
            {
                Dismiss();
            };

            _btnCopyAllToClipboard.Click += BtnCopyAllToClipboard_Click;

            Entities.Zip.OnZipCreated += Zip_OnZipCreated;
            Entities.Zip.OnZipDetailsReceived += Zip_OnZipDetailsReceived;

            return _mainView;
        }

        /// <summary>
        /// On the first resume, starts the requests for files set earlier. On later resumes,
        /// rebuilds any missing rows from the restored state and resumes polling if it was active.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            if (!_hasStartedRequesting)
            {
                // Begin the request
                if (_filesToDownload != null)
                {
                    SetDownloads(_filesToDownload, _fileDownloadMethod);
                }
            }
            else
            {
                PopulateTable();

                if (_isTimerStarted)
                {
                    _timer.Start();
                }
            }
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Dialog dlg = base.OnCreateDialog(savedInstanceState);

            // The Back key stops polling before dismissing.
            dlg.KeyPress += (object sender, DialogKeyEventArgs args) =>
            {
                if (args.KeyCode == Keycode.Back)
                {
                    _timer.Stop();
                    Dismiss();
                }
            };

            return dlg;
        }

        /// <summary>
        /// Saves enough to rebuild the dialog. Each DownloadLinkRequest writes its own keys, which
        /// OnActivityCreated finds by prefix.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutString("DownloadLinkDialog.Title", _strDialogTitle);

            outState.PutInt("DownloadLinkDialog.FileDownloadMethod", (int)_fileDownloadMethod);

            outState.PutBoolean("DownloadLinkDialog.HasStartedRequesting", _hasStartedRequesting);
            outState.PutBoolean("DownloadLinkDialog.HasTimerStarted", _isTimerStarted);

            if (_filesToDownload != null)
                outState.PutLongArray("DownloadLinkDialog.FilesToDownload", _filesToDownload.Select((i) => i.Id ?? long.MaxValue).ToArray());

            if (_pendingRequestIds != null)
                _pendingRequestIds.SaveToBundle(outState, "PendingDownloadLinks");

            if (_downloadDetailsPerRequestId != null)
            {
                foreach (KeyValuePair<long, DownloadLinkRequest> pair in _downloadDetailsPerRequestId)
                {
                    pair.Value.PutToBundle(outState);
                }
            }
        }

        private void StartTimer()
        {
            _isTimerStarted = true;
            _timer?.Start();
        }

        private void StopTimer()
        {
            _isTimerStarted = false;
            _timer?.Stop();
        }

        #region Event Handlers
        /// <summary>
        /// Runs for every zip created anywhere in the app. Only request ids this dialog is waiting
        /// on are handled, and UI work is marshalled to the UI thread.
        /// </summary>
        private void Zip_OnZipCreated(Entities.Zip zip, File[] filesArchived, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_pendingRequestIds.Exists(requestId))
                return;

            Activity?.RunOnUiThread(() =>
            {
                if (actionStatus != RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(Context, "Due to an issue, we failed to collect one of the download links.", ToastLength.Long);

                    DownloadLinkRequest downloadLinkRequest = _downloadDetailsPerRequestId[requestId];
                    // "FAILED" is the marker PopulateTable shows as "Not Found".
                    downloadLinkRequest.DownloadLink = "FAILED";

                    PopulateTable();
                    _pendingRequestIds.RemoveIfExists(requestId);
                    return;
                }

                DownloadLinkRequest downloadRequest = _downloadDetailsPerRequestId[requestId];
                downloadRequest.ZipId = zip.ZipId;

                _pendingRequestIds.RemoveIfExists(requestId);

                // The first successful zip polls at once instead of waiting 3 seconds, then starts
                // the periodic timer.
                if (!_timer.Enabled)
                {
                    Timer_Elapsed(_timer, null);
                    StartTimer();
                }
            });
        }

        /// <summary>
        /// RemoveIfExists both filters for this dialog's poll requests and consumes the id, so each
        /// reply is handled once. Failed replies are ignored, and the next timer tick polls again.
        /// </summary>
        private void Zip_OnZipDetailsReceived(Entities.Zip zip, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_zipStatusRequestIds.RemoveIfExists(requestId) || actionStatus != RemoteActionStatus.Success)
                return;

            zip.Downloaded = true;

            Activity?.RunOnUiThread(() =>
            {
                // Polling pauses while the reply is applied and is restarted below only if work
                // remains.
                StopTimer();

                if (actionStatus == RemoteActionStatus.Success && !string.IsNullOrWhiteSpace(zip.Url))
                {
                    // The row is matched by ZipId because poll request ids are not the keys of
                    // _downloadDetailsPerRequestId.
                    KeyValuePair<long, DownloadLinkRequest> requestPair = _downloadDetailsPerRequestId.First((i) => i.Value.ZipId == zip.ZipId);
                    requestPair.Value.DownloadLink = zip.Url;

                    PopulateTable();

                    // Polling continues while any row has a zip but no link yet.
                    if (_downloadDetailsPerRequestId.Any((i) => i.Value.ZipId != null && i.Value.DownloadLink == null))
                        StartTimer();
                }
                else
                {
                    // No URL yet: polling resumes only once no zip creations are still pending.
                    if (_pendingRequestIds.GetRequestIds().Length == 0)
                        StartTimer();
                }

            });
        }

        /// <summary>
        /// Runs on a timer thread, or directly from Zip_OnZipCreated. Issues a details request for
        /// every row that has a ZipId but no link, and each request id goes into
        /// _zipStatusRequestIds.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            foreach (KeyValuePair<long, DownloadLinkRequest> pair in _downloadDetailsPerRequestId)
            {
                DownloadLinkRequest downloadLinkRequest = pair.Value;

                if (downloadLinkRequest.ZipId != null && downloadLinkRequest.DownloadLink == null)
                {
                    ZipCache zipCache = ZipCache.GetInstance();
                    Entities.Zip zip = zipCache.Find(downloadLinkRequest.ZipId ?? long.MaxValue);
                    zip?.GetZipDetails(_zipStatusRequestIds);
                }
            }
        }

        private void BtnCopyAllToClipboard_Click(object sender, EventArgs e)
        {
            // Joins every non-blank link with newlines. The button is enabled only when such a
            // link exists, so Aggregate, which throws on an empty sequence, always receives at
            // least one item.
            string allDownloadLinks = _downloadDetailsPerRequestId.Select((i) => i.Value.DownloadLink).Where((i) => !string.IsNullOrWhiteSpace(i)).Aggregate((a, b) => a + System.Environment.NewLine + b);

            ClipboardManager clipboard = (ClipboardManager)Context.GetSystemService(Context.ClipboardService);
            ClipData clip = ClipData.NewPlainText("Put.io Download Links", allDownloadLinks);

            clipboard.PrimaryClip = clip;
            Utilities.Utilities.ShowToast(Context, "The download links were copied to the clipboard successfully !", ToastLength.Long);
        }

        #endregion

        /// <summary>
        /// Before the table is inflated, or once requests have started, this only stores the
        /// arguments; OnResume calls it again to act on them.
        /// </summary>
        public void SetDownloads(File[] filesToDownload, DownloadMethod downloadMethod)
        {
            if (_hasStartedRequesting || _tblDownloadableItemDetails == null)
            {
                _fileDownloadMethod = downloadMethod;
                _filesToDownload = filesToDownload;

                return;
            }

            _fileDownloadMethod = downloadMethod;
            _filesToDownload = filesToDownload;
            _hasStartedRequesting = true;

            // Resets all polling and request state so results from an earlier set cannot match the
            // new rows.
            _isTimerStarted = false;
            _timer.Stop();

            _pendingRequestIds.Clear();
            _zipStatusRequestIds.Clear();
            _downloadDetailsPerRequestId.Clear();

            _tblDownloadableItemDetails.RemoveAllViews();

            // Directories have no direct link, so each one must be zipped.
            Entities.File[] directories = filesToDownload.Where((i) => i is Directory).ToArray();
            Entities.File[] nonDirectories = filesToDownload.Where((i) => !(i is Directory)).ToArray();

            if (downloadMethod == DownloadMethod.Individual)
            {
                // Plain files need no server round trip; their row shows the link immediately.
                foreach (Entities.File file in nonDirectories)
                {
                    DownloadLinkRequest downloadDetails = new DownloadLinkRequest
                    {
                        FileName = file.FileName,
                        DownloadLink = file.SimpleDownloadUrl,
                    };

                    _downloadDetailsPerRequestId.Add(downloadDetails.DownloadRequestId, downloadDetails);
                }

                foreach (Entities.File directory in directories)
                {
                    // The zip request id is read back from _pendingRequestIds and used as this
                    // row's key, so Zip_OnZipCreated can find the row.
                    Entities.Zip.CreateZip(_pendingRequestIds, false, new Entities.File[] { directory });
                    long? zipRequestId = _pendingRequestIds.GetRequestId() ?? long.MaxValue;

                    DownloadLinkRequest downloadDetails = new DownloadLinkRequest(zipRequestId ?? long.MaxValue)
                    {
                        FileName = $"{directory.FileName}.zip"
                    };

                    _downloadDetailsPerRequestId.Add(downloadDetails.DownloadRequestId, downloadDetails);
                }
            }
            else if (downloadMethod == DownloadMethod.SingleArchive)
            {
                // Zips all selected files together; a row is added only if CreateZip registered a
                // request.
                Entities.Zip.CreateZip(_pendingRequestIds, false, _filesToDownload);

                if (_pendingRequestIds.Count > 0)
                {
                    // The row label joins all names with commas, e.g. "a.mkv" and "Docs" give
                    // "a.mkv,Docs.zip".
                    string zipFriendlyFileName = filesToDownload.Select((i) => i.FileName).Aggregate((a, b) => a + "," + b);

                    long? zipRequestId = _pendingRequestIds.GetRequestId() ?? long.MaxValue;
                    DownloadLinkRequest downloadDetails = new DownloadLinkRequest(zipRequestId ?? long.MaxValue)
                    {
                        FileName = $"{zipFriendlyFileName}.zip"
                    };

                    _downloadDetailsPerRequestId.Add(downloadDetails.DownloadRequestId, downloadDetails);
                }
            }

            PopulateTable();
        }

        /// <summary>
        /// Inflates a row only for entries without one, so repeated calls update rows in place.
        /// Each row then shows one of three states: the link with a copy icon, "Not Found" for the
        /// "FAILED" marker, or a progress bar while no link exists.
        /// </summary>
        private void PopulateTable()
        {
            foreach (KeyValuePair<long, DownloadLinkRequest> pair in _downloadDetailsPerRequestId)
            {
                if (pair.Value.RowObj == null)
                {
                    var layoutInflater = LayoutInflater.From(Context);

                    pair.Value.RowObj = new DownloadLinkStatusRow((TableRow)layoutInflater.Inflate(Resource.Layout.DownloadLinkStatusTableRow, null));
                    pair.Value.RowObj.LblDownloadName.Text = pair.Value.FileName;

                    Utilities.Utilities.SetDefaultFont(pair.Value.RowObj.ContainerRow);

                    _tblDownloadableItemDetails.AddView(pair.Value.RowObj.ContainerRow);
                }

                if (pair.Value.DownloadLink != null && pair.Value.DownloadLink != "FAILED")
                {
                    pair.Value.RowObj.LblDownloadLink.Text = pair.Value.DownloadLink;
                    // The copy icon carries its link in Tag; the failure state clears it.
                    pair.Value.RowObj.ImgCopyToClipboard.Tag = pair.Value.DownloadLink;
                    pair.Value.RowObj.LblDownloadLink.Visibility = ViewStates.Visible;
                    pair.Value.RowObj.PrgDownloadStatus.Visibility = ViewStates.Gone;
                    pair.Value.RowObj.ImgCopyToClipboard.Visibility = ViewStates.Visible;
                }
                else if (pair.Value.DownloadLink != null && pair.Value.DownloadLink == "FAILED")
                {
                    pair.Value.RowObj.LblDownloadLink.Text = "Not Found";
                    pair.Value.RowObj.ImgCopyToClipboard.Tag = null;
                    pair.Value.RowObj.LblDownloadLink.Visibility = ViewStates.Visible;
                    pair.Value.RowObj.PrgDownloadStatus.Visibility = ViewStates.Gone;
                    pair.Value.RowObj.ImgCopyToClipboard.Visibility = ViewStates.Gone;
                }
                else
                {
                    pair.Value.RowObj.LblDownloadLink.Visibility = ViewStates.Gone;
                    pair.Value.RowObj.PrgDownloadStatus.Visibility = ViewStates.Visible;
                    pair.Value.RowObj.ImgCopyToClipboard.Visibility = ViewStates.Gone;
                }
            }

            _btnCopyAllToClipboard.Enabled = _downloadDetailsPerRequestId.Any((i) => !string.IsNullOrWhiteSpace(i.Value.DownloadLink));
        }

        /// <summary>
        /// Sizes the window to 90% of the screen in dp, capped at 300 dp wide and 430 dp high, then
        /// converts back to pixels. Example: 1080x1920 px at density 3 is 360x640 dp, giving
        /// 324→300 and 576→430, so 900x1290 px.
        /// </summary>
        private void SetDefaultSize()
        {
            IWindowManager windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

            global::Android.Views.Display display = windowManager.DefaultDisplay;
            DisplayMetrics outMetrics = new DisplayMetrics();
            display.GetMetrics(outMetrics);

            float density = Resources.DisplayMetrics.Density;
            float dpHeight = outMetrics.HeightPixels / density;
            float dpWidth = outMetrics.WidthPixels / density;

            dpHeight = Math.Min((int)(dpHeight * 0.9), 430);
            dpWidth = Math.Min((int)(dpWidth * 0.9), 300);

            Dialog.Window.SetLayout((int)(dpWidth * density), (int)(dpHeight * density));
        }

        /// <summary>
        /// Size is applied on every start, after the dialog window exists.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            SetDefaultSize();
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            _timer?.Stop();
            base.OnCancel(dialog);
        }

        /// <summary>
        /// Stops polling while hidden without clearing _isTimerStarted, so OnResume can restart it.
        /// </summary>
        public override void OnStop()
        {
            _timer?.Stop();
            base.OnStop();
        }

        /// <summary>
        /// The zip events are static, so unsubscribing here stops callbacks from reaching this
        /// fragment after its views are gone.
        /// </summary>
        public override void OnDestroyView()
        {
            Entities.Zip.OnZipCreated -= Zip_OnZipCreated;
            Entities.Zip.OnZipDetailsReceived -= Zip_OnZipDetailsReceived;
            base.OnDestroyView();
        }

        /// <summary>
        /// Before the view exists, the size is stored and applied in OnCreateView; otherwise it is
        /// set on the root view's layout params, creating them if missing.
        /// </summary>
        public void SetSize(int width, int height)
        {
            if (_mainView == null)
            {
                _width = width;
                _height = height;

                return;
            }

            ViewGroup.LayoutParams layoutParams = _mainView.LayoutParameters ?? new LinearLayout.LayoutParams(width, height);
            layoutParams.Width = width;
            layoutParams.Height = height;

            _mainView.LayoutParameters = layoutParams;
        }

        /// <summary>
        /// Sets the title text. It is also kept in _strDialogTitle so it survives recreation and
        /// can be set before the view exists.
        /// </summary>
        public void SetMessage(string content)
        {
            if (_lblDialogTitle == null)
                _strDialogTitle = content;
            else
                _lblDialogTitle.Text = _strDialogTitle = content;
        }
    }
}
