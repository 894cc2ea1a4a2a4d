/*
 * Adds a remote transfer from a magnet or http(s) link, or from a torrent file, into a chosen
 * remote folder. The link or file can come from an incoming intent, the system document picker or
 * an in-app local file browser. OnCreate looks up the views, loads the caches, picks folder 0 as
 * the default target and attaches handlers to the dialogs and to static Directory and Transfer
 * events. OnResume feeds the intent's link or file into SetData, which decides whether the link
 * text box or the file button is shown. BtnOk_OnClick copies content URIs to a temp file, then
 * either sends the typed link through Transfer.Add or uploads the local file. In both cases it
 * hands over _requestIdListContainer, and the event handlers react only to request ids they can
 * remove from it; they then hide the loading dialog, toast a result and finish.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using File = Java.IO.File;
using Stream = System.IO.Stream;

namespace Put.Io.Client.Android.Code.Classes.UI.Activities
{
    [Activity(Icon = "@drawable/IcoPutIoCircular", Theme = "@style/Theme.Dialog.Activity", NoHistory = false, Label = "Add Transfer")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "magnet")]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataSchemes = new[] { "https", "http", "file", "content" }, DataMimeType = "application/x-bittorrent", DataHost = "*")]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataSchemes = new[] { "https", "http", "file" }, DataPathPattern = ".*\\*.torrent", DataHost = "*")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataMimeType = "text/plain", DataHost = "*", DataPathPrefixes = new[] { "https://", "http://", "ftp://" })]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataMimeType = "application/x-bittorrent", DataHost = "*")]
    public class AddTransfer : AppCompatActivity
    {
        // The currently chosen source: a magnet or http(s) link, or a file or content URI. It
        // stays null until an intent, the document picker or the local browser sets it, and
        // BtnOk_OnClick does nothing while it is null.
        private global::Android.Net.Uri _urlData;
        private LinearLayout _layoutMain;
        
        private EditText _txtMagnetUrl;

        private Button _btnSelectTorrent;
        private Button _btnSaveLocation;
        private Button _btnCancel;
        private Button _btnOk;

        private TextView _lblIcoLink;
        private TextView _lblIcoFolder;
        
        // Remote folder that receives the transfer or upload; it starts as folder 0 and is
        // replaced when the remote folder browser returns Ok.
        private Directory _selectedDirectory;

        private LoadingDialog _loadingDialog;
        private InformDialog _informDialog;
        private ConfirmDialog _confirmDialog;
        private RemoteFolderBrowserDialog _remoteFolderBrowserDialog;
        private LocalFileBrowserDialog _localFileBrowserDialog;

        // Handed to Transfer.Add and UploadFile; the static event handlers act only when
        // RemoveIfExists returns true for the event's request id, so events for requests this
        // activity did not track are ignored.
        private RequestIdListContainer _requestIdListContainer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A transparent window background lets only the dialog-styled layout show over
            // whatever is behind this activity.
            Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            // A tap outside the dialog-styled window does not close the activity.
            SetFinishOnTouchOutside(false);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.layout_add_transfer);
                
            Utilities.Utilities.SetupAnalytics(this);
            Utilities.Utilities.SetContext(ApplicationContext);
            Utilities.Utilities.SetAssetManager(Assets);

            _layoutMain = FindViewById<LinearLayout>(Resource.Id.layout_main_add_transfer);
            
            _txtMagnetUrl = FindViewById<EditText>(Resource.Id.txt_magnetUrl_add_transfer);

            _btnSelectTorrent = FindViewById<Button>(Resource.Id.btn_selectTorrent_add_transfer);
            _btnSaveLocation = FindViewById<Button>(Resource.Id.btn_saveLocation_add_transfer);
            _btnCancel = FindViewById<Button>(Resource.Id.btn_cancel_add_transfer);
            _btnOk = FindViewById<Button>(Resource.Id.btn_ok_add_transfer);

            _lblIcoLink = FindViewById<TextView>(Resource.Id.lbl_icoLink_add_transfer);
            _lblIcoFolder = FindViewById<TextView>(Resource.Id.lbl_icoFolder_add_transfer);

            // The caches are loaded before the FileCache lookup below, which reads from them.
            CacheUtilities.LoadupEverything();

            // `as Directory` yields null both when id 0 is missing and when it is cached as
            // something other than a Directory; the block below then creates and records a folder
            // named "Your Files".
            _selectedDirectory = FileCache.GetInstance().Find(0) as Directory;
            
            _requestIdListContainer = new RequestIdListContainer();
            if (_selectedDirectory == null)
            {
                _selectedDirectory = new Directory(0)
                {
                    FileName = "Your Files"
                };
                FileCache.GetInstance().Record(_selectedDirectory);
            }

            // FindFragmentByTag returns a dialog fragment the fragment manager kept, for example
            // after the activity is recreated, so the handlers attached below land on the instance
            // actually on screen; a new dialog is built only when none exists under that tag.
            _remoteFolderBrowserDialog = SupportFragmentManager.FindFragmentByTag("SelectRemoteFolder") as RemoteFolderBrowserDialog ?? new RemoteFolderBrowserDialog(_selectedDirectory);

            _localFileBrowserDialog = SupportFragmentManager.FindFragmentByTag("SelectTorrentFileToUpload") as LocalFileBrowserDialog ?? new LocalFileBrowserDialog("LocalTorrentFilter", new[] { global::Android.OS.Environment.ExternalStorageDirectory });

            // This dialog may be showing under either tag, so both are checked and the first match
            // is used.
            _informDialog = SupportFragmentManager.FindFragmentByTag("ShowFileWithInvalidMimeTypeError") as InformDialog ?? SupportFragmentManager.FindFragmentByTag("AddTransfer.ShowWithNoStoragePermission") as InformDialog ?? new InformDialog();
            _confirmDialog = SupportFragmentManager.FindFragmentByTag("ShowNeedsLoginToApp") as ConfirmDialog ?? new ConfirmDialog();
            // As with the inform dialog, both tags under which the loading dialog is shown in this
            // class are checked.
            _loadingDialog = SupportFragmentManager.FindFragmentByTag("UploadingTorrentAsTransfer") as LoadingDialog ?? SupportFragmentManager.FindFragmentByTag("WaitForLogoutCleanup") as LoadingDialog ?? new LoadingDialog();

            Utilities.Utilities.SetDefaultFont(_layoutMain);

            Utilities.Utilities.SetTypeface(_lblIcoFolder, Utilities.Utilities.GetIconFontTypeface1());
            Utilities.Utilities.SetTypeface(_lblIcoLink, Utilities.Utilities.GetIconFontTypeface1());

            _lblIcoFolder.Text = ApplicationContext.GetString(Resource.String.just_a_folder_icon);
            _lblIcoLink.Text = ApplicationContext.GetString(Resource.String.just_a_link_icon);

            Title = "";

            _btnSelectTorrent.Selected = true;
            _btnSaveLocation.Selected = true;
            
            _btnOk.Click += BtnOk_OnClick;
            _btnCancel.Click += BtnCancel_OnClick;
            _btnSaveLocation.Click += BtnSaveLocation_OnClick;
            _btnSelectTorrent.Click += BtnSelectTorrent_OnClick;

            _txtMagnetUrl.TextChanged += TxtMagnetUrl_OnTextChanged;
        
            _remoteFolderBrowserDialog.OnOptionSelected += RemoteFolderBrowserDialog_OnOptionSelected;
            _localFileBrowserDialog.OnOptionSelected += LocalFileBrowserDialog_OnOptionSelected;
        
            _confirmDialog.OnOptionSelected += ConfirmDialog_OnOptionSelected;
            
            // These events are static, so they fire for every upload and transfer request, not
            // just this activity's; the handlers filter them by request id.
            Entities.Directory.OnTransferUploaded += Directory_OnTransferUploaded;
            Entities.Directory.OnFileUploaded += Directory_OnFileUploaded;
            
            Transfer.OnTransferAddedEventHandler += Transfer_OnTransferAddedEventHandler;
        }
        
        protected override void OnResume()
        {
            base.OnResume();

            // A URI chosen after launch (picker or local browser) takes precedence over the
            // launching intent's data, so returning from the picker keeps the picked file.
            // OnActivityResult runs before OnResume, so _urlData is already set by then.
            if (Intent.Data != null)
            {
                SetData(_urlData ?? Intent.Data);
            }
            else if (Intent.Action == Intent.ActionSend)
            {
                switch (Intent.Type)
                {
                    case "application/x-bittorrent":
                        // The pattern match skips the call when the stream extra is missing or is
                        // not a Uri.
                        if (Intent.Extras.Get(Intent.ExtraStream) is global::Android.Net.Uri uriExtra)
                        {
                            SetData(uriExtra);
                        }

                        break;
                    case "text/plain":
                        string textExtra = Intent.GetStringExtra(Intent.ExtraText);
                        if (textExtra != null)
                        {
                            SetData(textExtra);
                        }

                        break;
                }
            }

            // A null token is read as "not logged in", and the login prompt is offered on each
            // resume until a token exists.
            if (Utilities.Utilities.GetUserToken(null) == null)
            {
                ShowConfirmation("You need to login via the app first.", "LOGIN", "ShowNeedsLoginToApp");
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only the ActionOpenDocument request (REQUEST_CODE_OpenTorrentDocument) is handled. Results from the alternative
            // picker (REQUEST_CODE_OpenTorrentDocumentCustom) are ignored.
            if (resultCode == Result.Ok && requestCode == Constants.REQUEST_CODE_OpenTorrentDocument && data.Data != null)
            {
                // The picked URI is stored in _urlData within the same call that turns it into a
                // readable path for the button label.
                string dataPath = Utilities.ContentResolver.GetContentPath(_urlData = data.Data);

                _btnOk.Enabled = _selectedDirectory != null && _urlData != null;

                _btnSelectTorrent.Text = dataPath;
                _btnSelectTorrent.Invalidate();
            }
        }
        
        // Button 2 carries the action text and button 1 is always CLOSE;
        // ConfirmDialog_OnOptionSelected treats Button2 as the login action and any other result
        // as leaving. The visibility check keeps the dialog from being shown twice, and tagName is
        // what OnCreate searches for when it reattaches.
        private void ShowConfirmation(string message, string buttonText = "OKAY", string tagName = "ShowAdditionalInformation")
        {
            if (_confirmDialog == null)
            {
                return;
            }

            _confirmDialog.SetMessage(message);
            _confirmDialog.SetButton2Text(buttonText);
            _confirmDialog.SetButton1Text("CLOSE");

            if (!_confirmDialog.IsVisible)
            {
                _confirmDialog.Show(SupportFragmentManager, tagName);
            }
        }

        // Any result other than Button2 closes the activity. Button2 clears the caches and
        // restarts the app so the user can log in again.
        private void ConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult result)
        {
            _confirmDialog.Dismiss();

            if (result != ConfirmDialog.DialogResult.Button2)
            {
                Finish();
                return;
            }

            DisplayMetrics displayMetrics = Resources.DisplayMetrics;

            _loadingDialog.SetTitle("Cleaning Up");
            _loadingDialog.SetContent("Please wait while we clean up the mess we made...");
            _loadingDialog.Show(SupportFragmentManager, "WaitForLogoutCleanup");
            // The width is six sevenths of the screen, using integer division: for example, 1080
            // px gives 6480 / 7 = 925 px.
            _loadingDialog.SetSize((6 * displayMetrics.WidthPixels) / 7, ViewGroup.LayoutParams.WrapContent);
            
            // Cleanup runs on a pool thread so the UI stays responsive. Dismiss and Restart act on
            // the dialog and the activity, so they are posted back with RunOnUiThread.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                CacheUtilities.CleanupEverything();

                RunOnUiThread(() =>
                {
                    _loadingDialog.Dismiss();
                    Utilities.Utilities.Restart(this);
                });
            });
        }

        // Handles the result of a link-based Transfer.Add. RunOnUiThread moves the dialog and
        // toast work onto the UI thread, whichever thread raises the event.
        private void Transfer_OnTransferAddedEventHandler(Transfer transfer, Directory parentDirectory, RemoteActionStatus actionStatus, long requestId)
        {
            if (!_requestIdListContainer.RemoveIfExists(requestId))
            {
                return;
            }

            RunOnUiThread(() =>
            {
                HideDialog(_loadingDialog);

                // Success, BadRequest and any other status each toast and then finish.
                // PermissionDenied returns early instead, so the activity stays open behind the
                // re-login prompt.
                if (actionStatus == RemoteActionStatus.Success)
                {
                    Utilities.Utilities.ShowToast(this, "The transfer was added successfully. You can visit the application to check the progress of this transfer.", ToastLength.Long);
                }
                else if (actionStatus == RemoteActionStatus.BadRequest)
                {
                    Utilities.Utilities.ShowToast(this, "We tried to add the transfer, but Put.io could not find anything to download there.", ToastLength.Long);
                }
                else if (actionStatus == RemoteActionStatus.PermissionDenied)
                {
                    ShowConfirmation("Looks like we don't have the necessary permissions to access your account. You will have to login again.", "RE-LOGIN", "ShowNeedsLoginToApp");
                    return;
                }
                else
                {
                    Utilities.Utilities.ShowToast(this, "We tried to add the transfer, but there was an issue.", ToastLength.Long);
                }

                Finish();
            });
        }
        
        // Handles a torrent file upload that produced a transfer. There is no BadRequest branch
        // here, so every status other than Success or PermissionDenied gets the generic failure
        // toast.
        private void Directory_OnTransferUploaded(global::Put.Io.Client.Android.Code.Classes.Entities.Directory sender, File fileUploaded, Transfer trabsferOnRemote, DateTime startTime, Upload.UploadStatus actionStatus, long requestId)
        {
            if (!_requestIdListContainer.RemoveIfExists(requestId))
            {
                return;
            }

            RunOnUiThread(() =>
            {
                HideDialog(_loadingDialog);

                if (actionStatus == Upload.UploadStatus.Success)
                {
                    Utilities.Utilities.ShowToast(this, "The transfer was added successfully. You can visit the application to check the progress of this transfer.", ToastLength.Long);
                }
                else if (actionStatus == Upload.UploadStatus.PermissionDenied)
                {
                    ShowConfirmation("Looks like we don't have the necessary permissions to access your account. You will have to login again.", "RE-LOGIN", "ShowNeedsLoginToApp");
                    return;
                }
                else
                {
                    Utilities.Utilities.ShowToast(this, "We tried to add the transfer, but there was an issue.", ToastLength.Long);
                }

                Finish();
            });
        }

        // Handles an upload that came back as an ordinary file rather than a transfer; it uses the
        // same request-id filter and the same early return on PermissionDenied.
        private void Directory_OnFileUploaded(global::Put.Io.Client.Android.Code.Classes.Entities.Directory sender, File fileUploaded, global::Put.Io.Client.Android.Code.Classes.Entities.File uploadedFileOnRemote, DateTime startedTime, Upload.UploadStatus uploadStatus, long requestId)
        {
            if (!_requestIdListContainer.RemoveIfExists(requestId))
            {
                return;
            }

            RunOnUiThread(() =>
            {
                HideDialog(_loadingDialog);

                // A file (not a transfer) came back, so the upload worked but was not taken as a
                // torrent. That is why the message says it will be handled as a regular file.
                if (uploadStatus == Upload.UploadStatus.Success)
                {
                    Utilities.Utilities.ShowToast(this, "We managed to upload the file you wanted. But the file does not look like a torrent file, so it will be processed like a regular file.", ToastLength.Long);
                }
                else if (uploadStatus == Upload.UploadStatus.PermissionDenied)
                {
                    ShowConfirmation("Looks like we don't have the necessary permissions to access your account. You will have to login again.", "RE-LOGIN", "ShowNeedsLoginToApp");
                    return;
                }
                else
                {
                    Utilities.Utilities.ShowToast(this, "We tried to add the torrent file. But for some reason it failed.", ToastLength.Long);
                }

                Finish();
            });
        }

        private void BtnOk_OnClick(object sender, EventArgs eventArgs)
        {
            // With nothing chosen the button is switched off again and no request is made.
            if (_urlData == null)
            {
                _btnOk.Enabled = false;
                return;
            }
            
            try
            {
                _loadingDialog.SetTitle("Adding Transfer");
                _loadingDialog.SetContent("Please wait while we add this transfer for you...");
                
                // The working copy may be replaced by a temp-file URI below, while _urlData keeps
                // the original content URI for the UI and for a retry.
                global::Android.Net.Uri urlDataCopy = _urlData;
                bool copiedFromContent = false;

                if (urlDataCopy.Scheme == "content")
                {
                    // CreateTempFile appends its own unique characters to the tick-count prefix,
                    // so repeated presses each get a new file in the app cache directory.
                    File tempFile = File.CreateTempFile(DateTime.Now.Ticks + "", ".torrent", ApplicationContext.CacheDir);

                    Stream inputStream = ContentResolver.OpenInputStream(urlDataCopy);
                    FileOutputStream outputStream = new FileOutputStream(tempFile);

                    byte[] buffer = new byte[32768];
                    int length;
                    // Copies 32768-byte chunks until Read returns 0, which marks the end of the
                    // content stream.
                    while ((length = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        outputStream.Write(buffer, 0, length);
                    }

                    outputStream.Close();
                    inputStream.Close();

                    urlDataCopy = global::Android.Net.Uri.FromFile(tempFile);
                    // The temp file lives in the cache directory, which normally sits under the
                    // app data directory; this flag lets it past the IsInAppDataDirectory check
                    // below.
                    copiedFromContent = true;
                }
                
                if (urlDataCopy.Scheme == "magnet" || urlDataCopy.Scheme == "http" || urlDataCopy.Scheme == "https")
                {
                    DisplayMetrics displayMetrics = Resources.DisplayMetrics;
                    _loadingDialog.Show(SupportFragmentManager, "UploadingTorrentAsTransfer");
                    _loadingDialog.SetSize((6 * displayMetrics.WidthPixels) / 7, ViewGroup.LayoutParams.WrapContent);

                    // The text box's trimmed contents are sent, not _urlData, so any edits the
                    // user made to the link are what gets added.
                    string url = _txtMagnetUrl.Text.Trim();
                    
                    Transfer.Add(_requestIdListContainer, url, _selectedDirectory);
                }
                else
                {
                    File localFile = new File(urlDataCopy.Path);

                    if (!copiedFromContent && IsInAppDataDirectory(localFile))
                    {
                        Utilities.Utilities.ShowToast(ApplicationContext, "This file cannot be added as a transfer.", ToastLength.Long);
                        return;
                    }

                    DisplayMetrics displayMetrics = Resources.DisplayMetrics;
                    _loadingDialog.Show(SupportFragmentManager, "UploadingTorrentAsTransfer");
                    _loadingDialog.SetSize((6 * displayMetrics.WidthPixels) / 7, ViewGroup.LayoutParams.WrapContent);

                    _selectedDirectory.UploadFile(_requestIdListContainer, localFile);
                }
            }
            catch (Exception)
            {
                // Show may not have been reached before the exception, so the dialog is hidden
                // only if it is visible. _urlData is left as it was, so pressing OK again retries.
                if (_loadingDialog.IsVisible)
                {
                    HideDialog(_loadingDialog);
                }
                
                Utilities.Utilities.ShowToast(ApplicationContext, "Oops... Something happened and were not able to add the transfer. You retry in a moment.", ToastLength.Long);
            }
        }
    
        private void BtnCancel_OnClick(object sender, EventArgs eventArgs)
        {
            Finish();
        }

        // Canonical paths resolve ".." and links before comparing. The separator suffix means a
        // data directory "/data/data/app" matches "/data/data/app" and
        // "/data/data/app/files/a.torrent", but not "/data/data/app2/a.torrent".
        private bool IsInAppDataDirectory(File file)
        {
            string dataDir = new File(ApplicationInfo.DataDir).CanonicalPath;
            string path = file.CanonicalPath;
            return path == dataDir || path.StartsWith(dataDir + File.Separator, StringComparison.Ordinal);
        }
    
        private void TxtMagnetUrl_OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // OK is enabled when a target folder exists and either the visible text box holds any
            // text or the visible file button has a URI behind it.
            _btnOk.Enabled = _selectedDirectory != null && ((_txtMagnetUrl.Visibility == ViewStates.Visible && _txtMagnetUrl.Text.Length > 0) || (_btnSelectTorrent.Visibility == ViewStates.Visible && _urlData != null));
        }

        // Tries the system document picker first, then a vendor-specific pick action, and finally
        // the in-app local browser. Each step is used only if the one before has no activity to
        // handle it.
        private void BtnSelectTorrent_OnClick(object sender, EventArgs eventArgs)
        {
            try
            {
                Intent intentToFilePicker = new Intent();
                intentToFilePicker.SetType("application/x-bittorrent");
                intentToFilePicker.SetAction(Intent.ActionOpenDocument);
                intentToFilePicker.AddCategory(Intent.CategoryOpenable);
                StartActivityForResult(intentToFilePicker, Constants.REQUEST_CODE_OpenTorrentDocument);
            }
            catch (ActivityNotFoundException)
            {
                try
                {
                    Intent intentSamsungAppIntegration = new Intent("com.sec.android.app.myfiles.PICK_DATA");
                    intentSamsungAppIntegration.PutExtra("CONTENT_TYPE", "application/x-bittorrent");
                    intentSamsungAppIntegration.AddCategory(Intent.CategoryDefault);
                    StartActivityForResult(intentSamsungAppIntegration, Constants.REQUEST_CODE_OpenTorrentDocumentCustom);
                }
                catch (ActivityNotFoundException)
                {
                    AskForLocalTorrentFile();
                }
            }
        }
        
        private void AskForLocalTorrentFile()
        {
            // When CheckAndGrantPermission returns true, the browser opens right away; otherwise
            // the request result is handled in OnRequestPermissionsResult.
            if (Utilities.Utilities.CheckAndGrantPermission(ApplicationContext, global::Android.Manifest.Permission.WriteExternalStorage))
            {
                _localFileBrowserDialog.SetTitle("Select a Torrent");
                _localFileBrowserDialog.Show(SupportFragmentManager, "SelectTorrentFileToUpload");
            }
            else
            {
                // CODE_GrantStoragePermissionsRequestCode marks this permission request, and OnRequestPermissionsResult checks for
                // it before opening the browser.
                ActivityCompat.RequestPermissions(this, new[] { global::Android.Manifest.Permission.WriteExternalStorage }, Constants.CODE_GrantStoragePermissionsRequestCode);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode != Constants.CODE_GrantStoragePermissionsRequestCode)
            {
                return;
            }

            // The permission is found by index instead of assuming position 0. An interrupted
            // request returns empty arrays, which gives -1 and no browser.
            int permissionIndex = Array.IndexOf(permissions, global::Android.Manifest.Permission.WriteExternalStorage);
            if (permissionIndex == -1 || grantResults[permissionIndex] != Permission.Granted)
            {
                return;
            }

            _localFileBrowserDialog.SetTitle("Select a Torrent");
            _localFileBrowserDialog.Show(SupportFragmentManager, "SelectTorrentFileToUpload");
        }

        private void RemoteFolderBrowserDialog_OnOptionSelected(object sender, RemoteFolderBrowserDialog.DialogResult result, Directory selectedDirectory, object context)
        {
            // The dialog is dismissed for every result; only Ok changes the target folder, updates
            // the button label and re-evaluates OK.
            _remoteFolderBrowserDialog.Dismiss();

            if (result != RemoteFolderBrowserDialog.DialogResult.Ok)
            {
                return;
            }
            
            if ((_selectedDirectory = selectedDirectory) != null)
            {
                _btnSaveLocation.Text = _selectedDirectory.FileName;
                _btnOk.Enabled = _selectedDirectory != null && _urlData != null;
            }
        }

        private void LocalFileBrowserDialog_OnOptionSelected(object sender, LocalFileBrowserDialog.DialogResult result, File selectedFile, object context)
        {
            _localFileBrowserDialog.Dismiss();

            if (result != LocalFileBrowserDialog.DialogResult.Ok)
            {
                return;
            }

            _urlData = global::Android.Net.Uri.FromFile(selectedFile);
        }

        private void BtnSaveLocation_OnClick(object sender, EventArgs eventArgs)
        {
            _remoteFolderBrowserDialog.SetTitle("Select a Folder");
            _remoteFolderBrowserDialog.Show(SupportFragmentManager, "SelectRemoteFolder");
        }
        
        private void SetData(global::Android.Net.Uri data)
        {
            // The URI is stored before the view check, so it is kept even if the views are not
            // found yet.
            _urlData = data;

            if (_btnSelectTorrent == null || _txtMagnetUrl == null)
            {
                return;
            }

            _btnOk.Enabled = false;
            // Both inputs are hidden first, and then exactly one is shown, depending on the
            // scheme.
            _btnSelectTorrent.Visibility = ViewStates.Gone;
            _txtMagnetUrl.Visibility = ViewStates.Gone;

            if ("https".Equals(data.Scheme) || "http".Equals(data.Scheme) || "magnet".Equals(data.Scheme))
            {
                _txtMagnetUrl.Visibility = ViewStates.Visible;

                // Setting Text raises TextChanged, whose handler enables OK for any non-empty text
                // in the visible box.
                string urlText = _txtMagnetUrl.Text = data.ToString().Trim();
                
                if (urlText.EndsWith(".torrent", StringComparison.Ordinal) || urlText.Contains(".torrent?") || urlText.Contains(".torrent&"))
                {
                    _btnOk.Enabled = true;
                }
            }
            else
            {
                // File and content URIs show the file button, labelled with a readable path, and
                // OK is enabled straight away.
                _btnSelectTorrent.Visibility = ViewStates.Visible;
                _btnSelectTorrent.Text = Utilities.ContentResolver.GetContentPath(data);

                _btnOk.Enabled = true;
            }
        }

        private void SetData(string data)
        {
            // Unlike the Uri overload, nothing is stored when the views are missing.
            if (_btnSelectTorrent == null || _txtMagnetUrl == null)
            {
                return;
            }

            _btnOk.Enabled = false;
            _btnSelectTorrent.Visibility = ViewStates.Gone;
            _txtMagnetUrl.Visibility = ViewStates.Visible;
            
            // Setting Text raises TextChanged, which enables OK when the trimmed text is not
            // empty.
            _txtMagnetUrl.Text = data.Trim();
            // The trimmed text is parsed, the same text the text box shows.
            _urlData = global::Android.Net.Uri.Parse(data.Trim());
        }
        
        // Any exception from Dismiss is swallowed, so the callers' toast and Finish steps still
        // run when the dialog cannot be dismissed.
        private void HideDialog(CustomDialogFragment dialog)
        {
            try
            {
                dialog.Dismiss();
            }
            catch (Exception)
            {
            }
        }
    }
}
