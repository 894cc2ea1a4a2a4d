/*
 * A dialog that lets the user pick a local file from a list built over one or more root
 * directories, using a filter method looked up by name in LocalFileFilterCache. Setters called
 * before the view exists only store their values in fields, which OnCreateView and OnResume later
 * push into the widgets. Those fields, plus the root paths and filter name, are written to the
 * Bundle on save and read back in OnActivityCreated, so the dialog can be rebuilt through the
 * parameterless constructor. OnResume builds the adapter, and a selection from it enables Ok.
 * Every outcome is reported through OnOptionSelected: Ok with the selected file, or Cancel with
 * null.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.IO;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Environment = Android.OS.Environment;
using DialogFragment = Android.Support.V4.App.DialogFragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;


namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    /// <summary>
    /// The dialog never dismisses itself; an OnOptionSelected subscriber has to close it after any
    /// result.
    /// </summary>
    public class LocalFileBrowserDialog : DialogFragment
    {

        #region Enums

        public enum DialogResult
        {
            Ok = 0,
            Cancel = 1,
        }

        #endregion

        #region Delegates

        /// <summary>
        /// selectedFile is null for Cancel; context is passed through unchanged from the _context
        /// field.
        /// </summary>
        public delegate void OptionSelected(object sender, DialogResult result, File selectedFile, object context);

        #endregion

        #region Events

        public event OptionSelected OnOptionSelected;

        #endregion

        #region Instance Members

        private string _strTitle;
        private string _strButtonCancelText;
        private string _strButtonOkText;
        /// <summary>
        /// The filter is kept by name because the delegate in _filter cannot be written to a
        /// Bundle; OnResume resolves it again from this name.
        /// </summary>
        private string _strFileFilterMethodName;


        private TextView _lblTitle;
        private RecyclerView _lstFolderList;
        private Button _btnCancel;
        private Button _btnOk;
        private LinearLayout _layoutLocalFolderBrowserDialog;


        private RecyclerView.LayoutManager _layoutManagerLocalFiles;
        private File[] _rootDirectories;
        private File _selectedFile;
        private LocalFileFilterCache.LocalFileFilterMethod _filter;
        private object _context;
        private LocalFileItemAdapter _adapter;
        /// <summary>
        /// Int32.MinValue means no pending size; SetSize stores real values here when called before
        /// the layout exists, and OnStart applies them.
        /// </summary>
        private int _height = Int32.MinValue;
        private int _width = Int32.MinValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Used when Android recreates the fragment, so every field starts unset and is refilled
        /// from the saved Bundle.
        /// </summary>
        public LocalFileBrowserDialog()
        {
        }

        public LocalFileBrowserDialog(string filterName = null, params File[] rootDirectories)
        {
           // The assignment inside the call stores the name for saving as a side effect; a null
           // name skips the cache lookup and leaves both the filter and the name null.
           this._filter = filterName == null ? null : LocalFileFilterCache.GetInstance().GetFilterMethod(_strFileFilterMethodName = filterName);
           _rootDirectories = rootDirectories;
           _selectedFile = null;
        }
        #endregion

        #region Super Overrides

        //Load on created
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;


            // Each key exists only if its field was non-null at save time, so a missing key leaves
            // the field at its current value. Roots are saved as absolute paths and rebuilt here
            // as new File objects.
            if (savedInstanceState != null && savedInstanceState.ContainsKey("LocalFileBrowserDialog.RootFolders"))
            {
                _rootDirectories = savedInstanceState.GetStringArray("LocalFileBrowserDialog.RootFolders").Select(i => new File(i)).ToArray();
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("LocalFileBrowserDialog.Title"))
            {
               _strTitle = savedInstanceState.GetString("LocalFileBrowserDialog.Title");
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("LocalFileBrowserDialog.OkButtonText"))
            {
                _strButtonOkText = savedInstanceState.GetString("LocalFileBrowserDialog.OkButtonText");
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("LocalFileBrowserDialog.CancelButtonText"))
            {
                _strButtonCancelText = savedInstanceState.GetString("LocalFileBrowserDialog.CancelButtonText");
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("LocalFileBrowserDialog.FileFilterMethodName"))
            {
                _strFileFilterMethodName = savedInstanceState.GetString("LocalFileBrowserDialog.FileFilterMethodName");
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (_rootDirectories != null)
            {
                outState.PutStringArray("LocalFileBrowserDialog.RootFolders", _rootDirectories.Select(i => i.AbsolutePath).ToArray());
            }
            if (_strTitle != null)
            {
                outState.PutString("LocalFileBrowserDialog.Title", _strTitle);
            }
            if (_strButtonOkText != null)
            {
                outState.PutString("LocalFileBrowserDialog.OkButtonText", _strButtonOkText);
            }
            if (_strButtonCancelText != null)
            {
                outState.PutString("LocalFileBrowserDialog.CancelButtonText", _strButtonCancelText);
            }
            if (_strFileFilterMethodName != null)
            {
                outState.PutString("LocalFileBrowserDialog.FileFilterMethodName", _strFileFilterMethodName);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // A transparent window background means only the inflated layout is drawn; NoTitle has
            // to be requested before the dialog's content is set.
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(global::Android.Graphics.Color.Transparent));
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            var view = inflater.Inflate(Resource.Layout.ControlLocalFolderBrowserDialog, container, false);

            _lblTitle = view.FindViewById<TextView>(Resource.Id.lblLocalFolderBrowserDialogTitle);
            _lstFolderList = view.FindViewById<RecyclerView>(Resource.Id.lstLocalFolderBrowserDialogFolderList);
            _btnCancel = view.FindViewById<Button>(Resource.Id.btnLocalFolderBrowserDialogCancel);
            _btnOk = view.FindViewById<Button>(Resource.Id.btnLocalFolderBrowserDialogOk);
            _layoutLocalFolderBrowserDialog = view.FindViewById<LinearLayout>(Resource.Id.layoutLocalFolderBrowserDialog);
            _layoutManagerLocalFiles = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);

            _lblTitle.SetTypeface(Utilities.Utilities.GetDefaultTypeface());
            _lstFolderList.SetTypeface(Utilities.Utilities.GetDefaultTypeface());
            _btnCancel.SetTypeface(Utilities.Utilities.GetDefaultTypeface());
            _btnOk.SetTypeface(Utilities.Utilities.GetDefaultTypeface());
            _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            _btnOk.Text = _strButtonOkText ?? "OKAY";

            // Ok stays disabled until the adapter reports a selection, so it cannot send a null
            // file.
            _btnOk.Enabled = false;

            // Width is a fixed 400 pixels and height wraps the content; SetSize, OnStart or Show
            // can replace these parameters later.
            _layoutLocalFolderBrowserDialog.LayoutParameters = new LinearLayout.LayoutParams(400, ViewGroup.LayoutParams.WrapContent);


            //create button event callbacks
            _btnCancel.Click += BtnCancel_OnClick;
            _btnOk.Click += BtnOk_OnClick;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();   
            // The filter is looked up again on every resume, which also covers a dialog rebuilt
            // without its constructor arguments.
            _filter = LocalFileFilterCache.GetInstance().GetFilterMethod(_strFileFilterMethodName);
            // A new adapter is built on each resume and the handler is attached to it. Any
            // selection made before the pause is therefore no longer reflected in the list, and Ok
            // is disabled again below.
            _adapter = new LocalFileItemAdapter(Activity, _lstFolderList, _filter, _rootDirectories);
            _lstFolderList.SetLayoutManager(_layoutManagerLocalFiles);
            _lstFolderList.SetAdapter(_adapter);
            _adapter.OnItemSelected += Adapter_OnFileSelected;
            _adapter.Init();
            //set local components to new content
            if (_lblTitle != null) _lblTitle.Text = _strTitle;
            if (_btnCancel != null) _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            if (_btnOk != null) _btnOk.Text = _strButtonOkText ?? "OKAY";
            //make sure to leave on start
            _btnOk.Enabled = false;
        }
        /// <summary>
        /// creates a dialog
        /// </summary>
        /// <param name="savedInstanceState"></param>
        /// <returns></returns>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var result = base.OnCreateDialog(savedInstanceState);
            //set dialog input event
            result.KeyPress += (sender, args) =>
            {
                //if user clicks back our such, throw cancel event
                if (args.KeyCode == Keycode.Back)
                {
                    // Back key is consumed here so the system cancel does not also call OnCancel;
                    // Cancel is reported once, on key-up.
                    args.Handled = true;
                    // For a Back key, both the down and up events are marked handled, but only the
                    // up event reports the result.
                    if (args.Event.Action == KeyEventActions.Up)
                        OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
                }

            };
            return result;
        }

        /// <summary>
        /// overrides show method to commit the dialog allowing state loss
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="tag"></param>
        public override void Show(FragmentManager manager, string tag)
        {
            // Committing with state loss allowed means a Show after the host's state was saved
            // does not throw; any other failure while adding is silently ignored.
            try
            {
                // Show clears _context, so listeners receive null as context for any result sent
                // after this call.
                _context = null;
                FragmentTransaction ft = manager.BeginTransaction();
                ft.Add(this, tag);
                ft.CommitAllowingStateLoss();
            }
            catch
            {
            }
            try
            {
                // Sets the layout to the full screen size in pixels; if this step fails, the
                // exception is dropped and the sizes from OnCreateView or SetSize stay in effect.
                var height = this.Resources.DisplayMetrics.HeightPixels;
                var width = this.Resources.DisplayMetrics.WidthPixels;
                _layoutLocalFolderBrowserDialog.LayoutParameters = new LinearLayout.LayoutParams(width, height);
            }
            catch
            {
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Both values must have been set by SetSize for the deferred size to be applied; by
            // now the layout exists, so SetSize changes it directly.
            if (_height != Int32.MinValue && _width != Int32.MinValue) SetSize(_width, _height);
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            // Reports Cancel for cancellations that go through the dialog's own cancel path rather
            // than the buttons.
            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
        }
        #endregion

        #region Custom Code
        private void BtnOk_OnClick(object sender, EventArgs eventArgs)
        {
            // _selectedFile holds the most recent selection; it is not cleared when OnResume
            // rebuilds the adapter.
            OnOptionSelected?.Invoke(this, DialogResult.Ok, _selectedFile, _context);
        }

        private void Adapter_OnFileSelected(object sender, LocalFileItemNode item)
        {
            // Every selection replaces the previous one; Ok stays enabled after that.
            _btnOk.Enabled = true;
            _selectedFile = item.FileDetail;
        }

        private void BtnCancel_OnClick(object sender, EventArgs eventArgs)
        {
            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
        }
        /// <summary>
        /// Sets the size of the dialog
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetSize(int width, int height)
        {
            // Before OnCreateView, the size is only remembered; OnStart applies it once the layout
            // exists.
            if (_layoutLocalFolderBrowserDialog == null)
            {
                _width = width;
                _height = height;
                return;
            }
            // The existing parameters are edited and then assigned back, because the view picks up
            // a new layout only when LayoutParameters is set.
            ViewGroup.LayoutParams headerParams = _layoutLocalFolderBrowserDialog.LayoutParameters;
            headerParams.Width = width;
            headerParams.Height = height;
            _layoutLocalFolderBrowserDialog.LayoutParameters = headerParams;
        }
        /// <summary>
        /// Sets the title of the dialog
        /// </summary>
        /// <param name="content"></param>
        public void SetTitle(string content)
        {
            // Storing the title in the field lets OnResume and OnSaveInstanceState use it; the
            // path below also stores it.
            if (_lblTitle == null)
            {
                _strTitle = content;
                return;
            }
            _lblTitle.Text = _strTitle = content;
        }
        /// <summary>
        /// Sets the text of the cancel button
        /// </summary>
        /// <param name="text"></param>
        public void SetButtonCancelText(string text)
        {
            // Before the view exists, the text is kept for OnCreateView, OnResume and the saved
            // state.
            if (_btnCancel == null)
            {
                _strButtonCancelText = text;
                return;
            }
            _btnCancel.Text = text;
        }
        /// <summary>
        /// Sets the text of the ok button
        /// </summary>
        /// <param name="text"></param>
        public void SetButtonOkText(string text)
        {
            // Before the view exists, the text is kept for OnCreateView, OnResume and the saved
            // state.
            if (_btnOk == null)
            {
                _strButtonOkText = text;
                return;
            }
            _btnOk.Text = text;
        }
        #endregion
    }
}
