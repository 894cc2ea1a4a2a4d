/*
 * Dialog fragment that lets the user pick a folder from a list built from given root directories
 * and reports the result through the OnOptionSelected event. A title, button texts or a size set
 * before the views exist are kept in fields and applied once the views are created; roots, title
 * and button texts are also written to and read back from the instance Bundle. OnResume builds a
 * new list adapter each time and keeps OK disabled until the adapter reports a selection. OK sends
 * Ok with the selected File; the Cancel button, the Back key and cancelling the dialog each send
 * Cancel with a null file.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.IO;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.Utilities;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using DialogFragment = Android.Support.V4.App.DialogFragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class LocalFolderBrowserDialog : DialogFragment
    {
        public enum DialogResult { Ok, Cancel }

        /// <summary>
        /// selectedFile is null for Cancel; context carries the _context field, which Show resets
        /// to null.
        /// </summary>
        public delegate void OptionSelected(object sender, DialogResult result, File selectedFile, object context);

        public event OptionSelected OnOptionSelected;

        private string _strTitle;
        private string _strButtonCancelText;
        private string _strButtonOkText;

        private TextView _lblTitle;
        private RecyclerView _lstFolderList;
        private Button _btnCancel;
        private Button _btnOk;
        private LinearLayout _layoutLocalFolderBrowserDialog;

        private RecyclerView.LayoutManager _layoutManagerLocalFolders;
        /// <summary>
        /// Handed to the adapter in OnResume; set by the params constructor or read back from the
        /// Bundle as absolute paths.
        /// </summary>
        private File[] _rootDirectories;

        private File _selectedFile;
        private object _context;

        private LocalFolderItemAdapter _adapter;

        /// <summary>
        /// int.MinValue marks "no pending size"; SetSize stores both values when the layout does
        /// not exist yet, and OnStart applies them only when both are set.
        /// </summary>
        private int _height = int.MinValue;
        private int _width = int.MinValue;

        /// <summary>
        /// Parameterless constructor used when the framework recreates the fragment; the roots then
        /// come from the saved Bundle.
        /// </summary>
        public LocalFolderBrowserDialog()
        {
        }

        public LocalFolderBrowserDialog(params File[] rootDirectories)
        {
            _rootDirectories = rootDirectories;
            _selectedFile = null;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Dialog.Window.Attributes.WindowAnimations = 2131689680;

            // Each key is checked on its own, so a value missing from the Bundle leaves its field
            // unchanged.
            if (savedInstanceState != null && savedInstanceState.ContainsKey("LocalFolderBrowserDialog.RootFolders"))
            {
                // Rebuilds File objects from the absolute paths written in OnSaveInstanceState.
                _rootDirectories = savedInstanceState.GetStringArray("LocalFolderBrowserDialog.RootFolders").Select(i => new File(i)).ToArray();
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("LocalFolderBrowserDialog.Title"))
            {
                _strTitle = savedInstanceState.GetString("LocalFolderBrowserDialog.Title");
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("LocalFolderBrowserDialog.OkButtonText"))
            {
                _strButtonOkText = savedInstanceState.GetString("LocalFolderBrowserDialog.OkButtonText");
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("LocalFolderBrowserDialog.CancelButtonText"))
            {
                _strButtonCancelText = savedInstanceState.GetString("LocalFolderBrowserDialog.CancelButtonText");
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Null fields are not written, so after a restore they fall back to the defaults used
            // in OnCreateView and OnResume.
            if (_rootDirectories != null)
            {
                outState.PutStringArray("LocalFolderBrowserDialog.RootFolders", _rootDirectories.Select(i => i.AbsolutePath).ToArray());
            }
            if (_strTitle != null)
            {
                outState.PutString("LocalFolderBrowserDialog.Title", _strTitle);
            }
            if (_strButtonOkText != null)
            {
                outState.PutString("LocalFolderBrowserDialog.OkButtonText", _strButtonOkText);
            }
            if (_strButtonCancelText != null)
            {
                outState.PutString("LocalFolderBrowserDialog.CancelButtonText", _strButtonCancelText);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            
            //remove outer container border.
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            // RequestFeature has to run before the dialog's content is set, which happens after
            // the view returned here is created.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle); // Remove title bar

            var view = inflater.Inflate(Resource.Layout.layout_local_folder_browser_dialog, container, false);

            _lblTitle = view.FindViewById<TextView>(Resource.Id.lblLocalFolderBrowserTitle);
            _lstFolderList = view.FindViewById<RecyclerView>(Resource.Id.lstLocalFolderBrowserFolderList);
            _btnCancel = view.FindViewById<Button>(Resource.Id.btnLocalFolderBrowserCancel);
            _btnOk = view.FindViewById<Button>(Resource.Id.btnLocalFolderBrowserOk);
            _layoutLocalFolderBrowserDialog = view.FindViewById<LinearLayout>(Resource.Id.layoutLocalFolderBrowserDialog);

            _layoutManagerLocalFolders = new LinearLayoutManager(Activity);

            Utilities.Utilities.SetTypeface(_lblTitle, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface((ViewGroup) _lstFolderList, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_btnCancel, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_btnOk, Utilities.Utilities.GetDefaultTypeface());

            // Stored texts take priority over the built-in defaults; OK starts disabled until a
            // folder is picked.
            _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            _btnOk.Text = _strButtonOkText ?? "OKAY";
            _btnOk.Enabled = false;

            // Fixed width of 400 pixels with wrap-content height; SetSize or Show may replace
            // these parameters later.
            _layoutLocalFolderBrowserDialog.LayoutParameters = new LinearLayout.LayoutParams(400, ViewGroup.LayoutParams.WrapContent); 
            
            _btnCancel.Click += BtnCancel_OnClick;
            _btnOk.Click += BtnOk_OnClick;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // A new adapter is built from _rootDirectories on every resume, and OK is disabled
            // again below, so a selection has to be made again after each resume.
            _adapter = new LocalFolderItemAdapter(Activity, _lstFolderList, _rootDirectories);
            _lstFolderList.SetLayoutManager(_layoutManagerLocalFolders);
            _lstFolderList.SetAdapter(_adapter);
            _adapter.OnItemSelected += Adapter_OnFileSelected;
            _adapter.Init();

            // Applies the stored texts again in case they were set or restored after OnCreateView
            // ran.
            if (_lblTitle != null) _lblTitle.Text = _strTitle;
            if(_btnCancel != null) _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            if(_btnOk != null) _btnOk.Text = _strButtonOkText ?? "OKAY";

            //always default to false and wait for a folder to be selected.
            _btnOk.Enabled = false;
        }

        /// <summary>
        /// Sends the last file reported by the adapter; only a selection from the adapter enables
        /// this button.
        /// </summary>
        private void BtnOk_OnClick(object sender, EventArgs eventArgs)
        {
            OnOptionSelected?.Invoke(this, DialogResult.Ok, _selectedFile, _context);
        }

        /// <summary>
        /// Each selection replaces the previous one and enables OK.
        /// </summary>
        private void Adapter_OnFileSelected(object sender, LocalFolderItemNode item)
        {
            _btnOk.Enabled = true;
            _selectedFile = item.FileDetail;
        }

        private void BtnCancel_OnClick(object sender, EventArgs eventArgs)
        {
            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            // Back key events report Cancel to subscribers.
            dialog.KeyPress += (sender, args) =>
            {
                if (args.KeyCode == Keycode.Back)
                {
                    OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
                }
            };

            return dialog;
        }

        /// <summary>
        /// Adds the fragment with CommitAllowingStateLoss so that showing after the host's state is
        /// saved does not throw; any failure is swallowed.
        /// </summary>
        public override void Show(FragmentManager manager, string tag)
        {
            try
            {
                _context = null; 

                var ft = manager.BeginTransaction();
                ft.Add(this, tag);
                ft.CommitAllowingStateLoss();

            }
            catch
            {
            }

            #region Dumb Code

            // Stretches the layout to the display size in pixels when the layout already exists;
            // while the field is still null the exception is ignored.
            try
            {
                var displayWidth = Resources.DisplayMetrics.WidthPixels;
                var displayHeight = Resources.DisplayMetrics.HeightPixels;
                _layoutLocalFolderBrowserDialog.LayoutParameters = new LinearLayout.LayoutParams(displayWidth, displayHeight);
            }
            catch
            {
                // ignored
            }

            #endregion
        }

        public override void OnStart()
        {
            base.OnStart();

            // Applies a size that SetSize stored before the layout existed.
            if (_height != int.MinValue && _width != int.MinValue)
            {
                SetSize(_width, _height);
            }
        }

        /// <summary>
        /// Cancelling the dialog also reports Cancel, after the base handling.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
        }

        /// <summary>
        /// Before OnCreateView the size is only stored for OnStart; after it, the current
        /// LayoutParameters are edited and assigned back so the layout picks up the change.
        /// </summary>
        public void SetSize(int width, int height)
        {
            if (_layoutLocalFolderBrowserDialog == null)
            {
                _width = width;
                _height = height;
                return;
            }

            var l = _layoutLocalFolderBrowserDialog.LayoutParameters;
            l.Width = width;
            l.Height = height;
            _layoutLocalFolderBrowserDialog.LayoutParameters = l;
        }

        /// <summary>
        /// Stores the title so OnResume and state saving use it, and shows it at once when the
        /// label exists.
        /// </summary>
        public void SetTitle(string content)
        {
            if (_lblTitle == null)
            {
                _strTitle = content;
                return;
            }
            _lblTitle.Text = _strTitle = content;
        }

        /// <summary>
        /// Before the view exists, the text is stored for OnCreateView, OnResume and state saving;
        /// after that it is set directly on the button.
        /// </summary>
        public void SetButtonCancelText(string text)
        {
            if (_btnCancel == null)
            {
                _strButtonCancelText = text;
                return;
            }
            _btnCancel.Text = text;
        }

        /// <summary>
        /// Uses the same deferral as SetButtonCancelText, for the OK button.
        /// </summary>
        public void SetButtonOkText(string text)
        {
            if (_btnOk == null)
            {
                _strButtonOkText = text;
                return;
            }
            _btnOk.Text = text;
        }
    }
}
