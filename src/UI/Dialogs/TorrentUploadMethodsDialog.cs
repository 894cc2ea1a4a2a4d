/*
 * Lets the user add a torrent either by typing a magnet or other URL or by picking a torrent file,
 * and choose the remote folder to save it in. The torrent Uri and Directory are then reported
 * through OnOptionSelected. The radio handlers, the URL field and the pick callbacks all lead into
 * UpdateOkayEnabledStatus, which enables Ok only for a complete choice. Picking a file first tries
 * a document picker, then a vendor picker, and last the built-in LocalFileBrowserDialog behind a
 * storage permission request; the folder comes from RemoteFolderBrowserDialog. Both child dialogs
 * are looked up under the same tags they are shown with, so an existing instance is reused.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Java.IO;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using ContentResolver = Put.Io.Client.Android.Code.Classes.Utilities.ContentResolver;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class TorrentUploadMethodsDialog : CustomDialogFragment
    {
        private string _strButtonCancelText;
        private string _strButtonOkText;

        public enum TorrentAddingMethod
        {
            AddMagnetUrl,
            UploadTorrentFile,
            None
        }

        public enum DialogResult
        {
            Ok,
            Cancel
        }

        /// <summary>
        /// The file or magnet Uri sent on Ok. It stays null until a file is picked, or in magnet
        /// mode until Ok is pressed.
        /// </summary>
        private Uri _selectedTorrent;
        /// <summary>
        /// Save folder. Reset points it at directory id 0, taken from FileCache when that entry is
        /// cached.
        /// </summary>
        private Directory _selectedDirectory;

        private TextView _lblSaveLocationIcon;

        private EditText _txtMagnetUrl;

        private Button _btnCancel;
        private Button _btnOk;

        private RadioButton _rbtnAddMagnetUrl;
        private RadioButton _rbtnUploadTorrentFile;

        private LinearLayout _layoutLoadingDialog;

        private Button _btnSelectTorrentFile;
        private Button _btnSaveLocation;

        private InformDialog _informDialog;
        private RemoteFolderBrowserDialog _remoteFolderBrowserDialog;
        private LocalFileBrowserDialog _localFileBrowserDialog;

        private object _context;

        /// <summary>
        /// int.MinValue marks a size that was never requested; OnStart applies the pair only when
        /// both were set.
        /// </summary>
        private int _height = int.MinValue;
        private int _width = int.MinValue;

        /// <summary>
        /// torrent and directory are both null when result is Cancel.
        /// </summary>
        public delegate void OptionSelected(object sender, DialogResult result, Uri torrent, Directory directory, object context);

        public event OptionSelected OnOptionSelected;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(global::Android.Graphics.Color.Transparent));
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            var view = inflater.Inflate(Resource.Layout.FragmentDialogTorrentUploadMethods, container, false);

            _lblSaveLocationIcon = view.FindViewById<TextView>(Resource.Id.lblSaveLocationIcon);

            _txtMagnetUrl = view.FindViewById<EditText>(Resource.Id.txtMagnetUrl);

            _btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);
            _btnOk = view.FindViewById<Button>(Resource.Id.btnOk);

            _rbtnAddMagnetUrl = view.FindViewById<RadioButton>(Resource.Id.rbtnMagnetUrl);
            _rbtnUploadTorrentFile = view.FindViewById<RadioButton>(Resource.Id.rbtnTorrentFile);

            _layoutLoadingDialog = view.FindViewById<LinearLayout>(Resource.Id.layoutLoadingDialog);

            _btnSelectTorrentFile = view.FindViewById<Button>(Resource.Id.btnSelectTorrentFile);
            _btnSaveLocation = view.FindViewById<Button>(Resource.Id.btnSaveLocation);

            // Reuses a folder browser already registered under this tag. Otherwise it creates one
            // rooted at cached directory 0, or at a new Directory(0) named "Your Files". Only that
            // creation path assigns _selectedDirectory here, and Reset below sets it again.
            _remoteFolderBrowserDialog = Activity.SupportFragmentManager.FindFragmentByTag("SelectRemoteFolder") as RemoteFolderBrowserDialog ??
                                         new RemoteFolderBrowserDialog(_selectedDirectory = FileCache.GetInstance().Find(0) as Directory ??
                                                                                            new Directory(0) {FileName = "Your Files"});

            // Fallback browser that starts at external storage, with the filter name passed as it
            // stands.
            _localFileBrowserDialog = Activity.SupportFragmentManager.FindFragmentByTag("SelectTorrentFileToUpload") as LocalFileBrowserDialog ??
                                      new LocalFileBrowserDialog("LocalTorrentFilter", new[] {Environment.ExternalStorageDirectory});

            _informDialog = Activity.SupportFragmentManager.FindFragmentByTag("TorrentUploadMethodsDialog.ShowInformDialog") as InformDialog ?? new InformDialog();

            Utilities.Utilities.SetTypeface(_layoutLoadingDialog, Utilities.Utilities.GetDefaultTypeface());

            Utilities.Utilities.SetTypeface(_btnCancel, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_btnOk, Utilities.Utilities.GetDefaultTypeface());

            // The save-location label uses the icon font instead of the default typeface.
            Utilities.Utilities.SetTypeface(_lblSaveLocationIcon, Utilities.Utilities.GetIconFontTypeface1());

            _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            _btnOk.Text = _strButtonOkText ?? "OKAY";

            _layoutLoadingDialog.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

            // Each radio handler unchecks the other button so only one method is active. It then
            // enables the input for that method and re-evaluates Ok.
            _rbtnAddMagnetUrl.CheckedChange += (sender, args) =>
            {
                if (_rbtnAddMagnetUrl.Checked) _rbtnUploadTorrentFile.Checked = false;

                _txtMagnetUrl.Enabled = _rbtnAddMagnetUrl.Checked;
                _btnSelectTorrentFile.Enabled = _rbtnUploadTorrentFile.Checked;

                UpdateOkayEnabledStatus();
            };
            _rbtnUploadTorrentFile.CheckedChange += (sender, args) =>
            {
                if (_rbtnUploadTorrentFile.Checked) _rbtnAddMagnetUrl.Checked = false;

                _txtMagnetUrl.Enabled = _rbtnAddMagnetUrl.Checked;
                _btnSelectTorrentFile.Enabled = _rbtnUploadTorrentFile.Checked;

                UpdateOkayEnabledStatus();
            };

            // Every edit re-checks the URL, so Ok follows what is typed.
            _txtMagnetUrl.TextChanged += (sender, args) =>
            {
                UpdateOkayEnabledStatus();
            };

            // Tapping the URL field switches to magnet mode.
            _txtMagnetUrl.Click += (sender, args) =>
            {
                if (!_rbtnAddMagnetUrl.Checked) _rbtnAddMagnetUrl.Checked = true;
            };

            _btnCancel.Click += (sender, args) =>
            {
                OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, null, _context);
            };
            // In magnet mode the trimmed text is parsed only now; in file mode the Uri from the
            // picker is sent. An exception from parsing or from a subscriber ends in a toast
            // instead of a result, and the dialog stays open.
            _btnOk.Click += (sender, args) =>
            {
                try
                {
                    if (_rbtnAddMagnetUrl.Checked)
                    {
                        _selectedTorrent = Uri.Parse(_txtMagnetUrl.Text.Trim());
                    }

                    OnOptionSelected?.Invoke(this, DialogResult.Ok, _selectedTorrent, _selectedDirectory, _context);
                }
                catch
                {
                    Utilities.Utilities.ShowToast(Context, "Oops... We couldn't add the torrent you wanted. Perhaps the URL is invalid ?...", ToastLength.Long);
                }
            };

            _btnSaveLocation.Click += BtnSaveLocation_Click;
            _btnSelectTorrentFile.Click += BtnSelectTorrentFile_Click;

            _remoteFolderBrowserDialog.OnOptionSelected += RemoteFolderBrowserDialog_OnOptionSelected;
            _localFileBrowserDialog.OnOptionSelected += LocalFileBrowserDialog_OnOptionSelected;


            // Magnet mode is the default. Checking it runs the handler above, which disables the
            // file button and sets Ok's state.
            _rbtnAddMagnetUrl.Checked = true;

            // Clears values left from earlier use. Its view updates are posted and run after this
            // method returns.
            Reset();

            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            dialog.KeyPress += (sender, args) =>
            {
                // Back is left to the default handling, which cancels the dialog; OnCancel then
                // reports Cancel once.
                if (args.KeyCode == Keycode.Back)
                {
                    args.Handled = false;
                }
                else
                {
                    args.Handled = false;
                }
            };

            return dialog;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only successful results are handled; a cancelled pick keeps the previous selection.
            if (resultCode == (int) Result.Ok)
            {
                // REQUEST_CODE_OpenTorrentDocument is the document picker and REQUEST_CODE_OpenTorrentDocumentCustom the fallback file-manager picker; both
                // return the chosen file in data.Data.
                if (requestCode == Constants.REQUEST_CODE_OpenTorrentDocument || requestCode == Constants.REQUEST_CODE_OpenTorrentDocumentCustom) // request Files App SAF
                {
                    if (data.Data != null)
                    {
                        // The returned content Uri becomes the torrent. The button shows the path
                        // that the project's ContentResolver helper, aliased in the usings,
                        // derives from it.
                        var uri = _selectedTorrent = data.Data;

                        var path = ContentResolver.GetContentPath(uri);

                        _btnSelectTorrentFile.Text = path;
                        _btnSelectTorrentFile.Invalidate();

                        UpdateOkayEnabledStatus();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the dialog to its start state: save folder back to directory 0, no torrent, and
        /// default button labels. Text changes go through Post, so they run on the view's UI thread
        /// after the current work. The ?. skips views not yet created. Clearing the URL text fires
        /// TextChanged, which leaves Ok disabled. The radio choice is not touched.
        /// </summary>
        public void Reset()
        {
            _selectedDirectory = FileCache.GetInstance().Find(0) as Directory ??
                                 new Directory(0) {FileName = "Your Files"};

            _selectedTorrent = null;

            _txtMagnetUrl?.Post(() =>
            {
                _txtMagnetUrl.Text = "";
            });
            _btnSelectTorrentFile?.Post(() =>
            {
                _btnSelectTorrentFile.Text = "Add";

            });
            _btnSaveLocation?.Post(() =>
            {
                _btnSaveLocation.Text = "Set";
            });
        }

        /// <summary>
        /// Disables Ok, then enables it for one of two complete cases. Magnet mode needs non-blank
        /// text matching either URL pattern, tested on the untrimmed text, plus a folder; "   "
        /// trims to length 0 and keeps Ok disabled. File mode needs a picked Uri and a folder.
        /// </summary>
        private void UpdateOkayEnabledStatus()
        {
            _btnOk.Enabled = false;

            if (_rbtnAddMagnetUrl.Checked &&
                _txtMagnetUrl.Text.Trim().Length > 0 &&
                (RegularExpressions.MagnetUrls.IsMatch(_txtMagnetUrl.Text) || RegularExpressions.OtherUrls.IsMatch(_txtMagnetUrl.Text)) &&
                _selectedDirectory != null)
            {
                _btnOk.Enabled = true;
            }
            else if (_rbtnUploadTorrentFile.Checked &&
                     _selectedTorrent != null &&
                     _selectedDirectory != null)
            {
                _btnOk.Enabled = true;
            }
        }

        private void BtnSelectTorrentFile_Click(object sender, EventArgs e)
        {
            try
            {
                // Tries the system document picker first (request REQUEST_CODE_OpenTorrentDocument), then a vendor
                // file-manager pick action (REQUEST_CODE_OpenTorrentDocumentCustom). If neither can be found, it falls back to the
                // built-in local browser.
                var pickITorrent = new Intent();
                // Limits the picker to the torrent MIME type. It is started on the fragment, so
                // the result arrives in this class's OnActivityResult.
                pickITorrent.SetType("application/x-bittorrent");
                pickITorrent.SetAction(Intent.ActionOpenDocument);
                pickITorrent.AddCategory(Intent.CategoryOpenable);
                this.StartActivityForResult(pickITorrent, Constants.REQUEST_CODE_OpenTorrentDocument);
            }
            catch (ActivityNotFoundException)
            {
                try
                {
                    // This action takes the MIME type as an extra instead of through SetType.
                    Intent filesApp = new Intent("com.sec.android.app.myfiles.PICK_DATA");
                    filesApp.PutExtra("CONTENT_TYPE", "application/x-bittorrent");
                    filesApp.AddCategory(Intent.CategoryDefault);
                    StartActivityForResult(filesApp, Constants.REQUEST_CODE_OpenTorrentDocumentCustom);
                }
                catch (ActivityNotFoundException)
                {
                    AskForLocalTorrentFile();
                }
            }
        }

        private void AskForLocalTorrentFile()
        {
            // The built-in browser reads external storage directly, so it needs the storage
            // permission first. Otherwise the grant result comes back through
            // OnRequestPermissionsResult under code CODE_GrantStoragePermissionsRequestCode.
            if (Utilities.Utilities.CheckAndGrantPermission(Context, global::Android.Manifest.Permission.WriteExternalStorage))
            {
                _localFileBrowserDialog.SetTitle("Select a Torrent");
                _localFileBrowserDialog.Show(Activity.SupportFragmentManager, "SelectTorrentFileToUpload");
            }
            else
            {
                RequestPermissions(new[] {global::Android.Manifest.Permission.WriteExternalStorage}, Constants.CODE_GrantStoragePermissionsRequestCode);
            }
        }

        /// <summary>
        /// Ignores other request codes. grantResults runs parallel to permissions, so the storage
        /// permission's index is looked up first. For permissions [WriteExternalStorage] with
        /// results [Granted], index 0 passes and the browser opens. A denial does nothing further.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode != Constants.CODE_GrantStoragePermissionsRequestCode)
                return;

            var index = Array.IndexOf(permissions, global::Android.Manifest.Permission.WriteExternalStorage);
            if (index != -1 && grantResults[index] == global::Android.Content.PM.Permission.Granted)
            {
                _localFileBrowserDialog.SetTitle("Select a Torrent");
                _localFileBrowserDialog.Show(Activity.SupportFragmentManager, "SelectTorrentFileToUpload");
            }
        }

        private void RemoteFolderBrowserDialog_OnOptionSelected(
            object sender,
            RemoteFolderBrowserDialog.DialogResult result,
            Directory selectedDirectory,
            object context)
        {
            // The folder browser is closed for every result. Only Ok with a non-null folder
            // updates the label and re-checks Ok.
            _remoteFolderBrowserDialog.Dismiss();

            if (result == RemoteFolderBrowserDialog.DialogResult.Ok)
            {
                if ((_selectedDirectory = selectedDirectory) != null)
                {
                    _btnSaveLocation.Text = _selectedDirectory.FileName;

                    UpdateOkayEnabledStatus();
                }
            }
        }

        private void LocalFileBrowserDialog_OnOptionSelected(
            object sender,
            LocalFileBrowserDialog.DialogResult result,
            Java.IO.File selectedFile,
            object context)
        {
            // Closed for any result. On Ok the file becomes a file-scheme Uri, and its name
            // replaces the button label.
            _localFileBrowserDialog.Dismiss();

            if (result == LocalFileBrowserDialog.DialogResult.Ok)
            {
                _selectedTorrent = Uri.FromFile(selectedFile);
                _btnSelectTorrentFile.Text = selectedFile.Name;

                UpdateOkayEnabledStatus();
            }
        }

        private void BtnSaveLocation_Click(object sender, EventArgs e)
        {
            // Shown under the tag that OnCreateView looks up, so a recreated dialog finds this
            // instance.
            _remoteFolderBrowserDialog.SetTitle("Select a Folder");
            _remoteFolderBrowserDialog.Show(Activity.SupportFragmentManager, "SelectRemoteFolder");
        }

        public override void OnStart()
        {
            base.OnStart();

            if (_height != int.MinValue && _width != int.MinValue)
            {
                SetSize(_width, _height);
            }
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);

            // Cancelling reports null torrent and folder, the same as the Cancel button.
            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, null, _context);
        }

        /// <summary>
        /// Before OnCreateView the size is only remembered for OnStart. Afterwards it goes straight
        /// into the root layout's parameters and is not stored.
        /// </summary>
        public void SetSize(int width, int height)
        {
            if (_layoutLoadingDialog == null)
            {
                _width = width;
                _height = height;

                return;
            }

            var lp = _layoutLoadingDialog.LayoutParameters;

            lp.Width = width;
            lp.Height = height;

            _layoutLoadingDialog.LayoutParameters = lp;
        }

        /// <summary>
        /// Always stores the text so a later OnCreateView uses it, and also shows it when the
        /// button exists. SetButtonOkText follows the same pattern.
        /// </summary>
        public void SetButtonCancelText(string text)
        {
            if (_btnCancel == null)
            {
                _strButtonCancelText = text;

                return;
            }

            _strButtonCancelText = _btnCancel.Text = text;
        }

        public void SetButtonOkText(string text)
        {
            if (_btnOk == null)
            {
                _strButtonOkText = text;

                return;
            }

            _strButtonOkText = _btnOk.Text = text;
        }
    }
}
