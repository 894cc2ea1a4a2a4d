/*
 * A dialog for choosing a remote Directory from a tree that starts at a single root, listed
 * through RemoteFolderItemAdapter. The root comes from the constructor, or from FileCache by id
 * when it is created without arguments or restored. On save, only the root's id and the text
 * fields go into the Bundle; on restore the id is looked up in FileCache again. While the adapter
 * expands a folder, its expanding and expanded events show and hide a loading overlay. A selection
 * enables Ok, and every outcome goes out through OnOptionSelected: Ok with the selected directory,
 * or Cancel with null.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{

    public class RemoteFolderBrowserDialog : CustomDialogFragment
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
        /// selectedDirectory is null for Cancel; context is passed through from the _context field.
        /// </summary>
        public delegate void OptionSelected(object sender, DialogResult result, Directory selectedDirectory, Object context);

        #endregion

        #region Events

        public event OptionSelected OnOptionSelected;

        #endregion

        #region Instance Members

        private string _strTitle;
        private string _strButtonCancelText;
        private string _strButtonOkText;



        private TextView _lblTitle;
        private RecyclerView _lstFolderList;
        private Button _btnCancel;
        private Button _btnOk;
        private LinearLayout _layoutRemoteFolderBrowserDialog;
        private LinearLayout _layoutRemoteFolderListLoading;


        private RecyclerView.LayoutManager _layoutManagerRemoteFolders;
        private Directory _rootDirectory;
        private Directory _selectedDirectory;
        private Object _context;
        private RemoteFolderItemAdapter _adapter;
        /// <summary>
        /// Int32.MinValue means no size is pending; SetSize fills these in before the layout
        /// exists, and OnStart applies them.
        /// </summary>
        private int _height = Int32.MinValue;
        private int _width = Int32.MinValue;

        #endregion

        #region Constructors

        public RemoteFolderBrowserDialog()
        {
            // Uses the cached entry with id 0 when it is a Directory; otherwise a new Directory(0)
            // is created, so the root is never null here.
            _rootDirectory = (FileCache.GetInstance().Find(0) as Directory) ?? new Directory(0);
        }

        public RemoteFolderBrowserDialog(Directory rootDirectory)
        {
            _rootDirectory = rootDirectory;
        }

        #endregion

        #region Super Overrides

        //Load on created
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;


            if (savedInstanceState != null && savedInstanceState.ContainsKey("RemoteFolderBrowser.RootDirectory"))
            {
                // If the saved id is missing from FileCache or is not a Directory, this falls back
                // to a new Directory(0), just like the parameterless constructor.
                _rootDirectory = (FileCache.GetInstance().Find(savedInstanceState.GetLong("RemoteFolderBrowser.RootDirectory")) as Directory) ?? new Directory(0);
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("RemoteFolderBrowser.Title"))
            {
                _strTitle = savedInstanceState.GetString("RemoteFolderBrowser.Title");
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("RemoteFolderBrowser.OkButtonText"))
            {
                _strButtonOkText = savedInstanceState.GetString("RemoteFolderBrowser.OkButtonText");
            }
            if (savedInstanceState != null && savedInstanceState.ContainsKey("RemoteFolderBrowser.CancelButtonText"))
            {
                _strButtonCancelText = savedInstanceState.GetString("RemoteFolderBrowser.CancelButtonText");
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (_rootDirectory != null)
            {
                // A null Id is saved as 0, so on restore it resolves through the id 0 lookup.
                outState.PutLong("RemoteFolderBrowser.RootDirectory", _rootDirectory.Id ?? 0);
            }
            if (_strTitle != null)
            {
                outState.PutString("RemoteFolderBrowser.Title", _strTitle);
            }
            if (_strButtonOkText != null)
            {
                outState.PutString("RemoteFolderBrowser.OkButtonText", _strButtonOkText);
            }
            if (_strButtonCancelText != null)
            {
                outState.PutString("RemoteFolderBrowser.CancelButtonText", _strButtonCancelText);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(global::Android.Graphics.Color.Transparent));
            // NoTitle has to be requested before content is added; the transparent background
            // leaves only the inflated layout visible.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            var view = inflater.Inflate(Resource.Layout.ControlRemoteFolderBrowserDialog, container, false);

            _lblTitle = view.FindViewById<TextView>(Resource.Id.lblRemoteFolderBrowserDialogTitle);
            _lstFolderList = view.FindViewById<RecyclerView>(Resource.Id.lstRemoteFolderBrowserDialogFolderList);
            _btnCancel = view.FindViewById<Button>(Resource.Id.btnRemoteFolderBrowserDialogCancel);
            _btnOk = view.FindViewById<Button>(Resource.Id.btnRemoteFolderBrowserDialogOk);
            _layoutRemoteFolderBrowserDialog = view.FindViewById<LinearLayout>(Resource.Id.layoutRemoteFolderBrowserDialog);
            _layoutRemoteFolderListLoading = view.FindViewById<LinearLayout>(Resource.Id.layoutRemoteFolderListLoading);
            _layoutManagerRemoteFolders = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);

            _lblTitle.SetTypeface(Utilities.Utilities.GetDefaultTypeface());
            _lstFolderList.SetTypeface(Utilities.Utilities.GetDefaultTypeface());
            _btnCancel.SetTypeface(Utilities.Utilities.GetDefaultTypeface());
            _btnOk.SetTypeface(Utilities.Utilities.GetDefaultTypeface());
            _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            _btnOk.Text = _strButtonOkText ?? "OKAY";
            // Unlike the button texts, a missing title falls back to an empty label.
            _lblTitle.Text = _strTitle ?? "";

            // Ok stays disabled until Adapter_OnItemSelected runs, so Ok is not sent before any
            // directory has been chosen.
            _btnOk.Enabled = false;

            // Both dimensions wrap the content; SetSize or OnStart can replace them with fixed
            // values.
            _layoutRemoteFolderBrowserDialog.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);


            //create button event callbacks
            _btnCancel.Click += BtnCancel_OnClick;
            _btnOk.Click += BtnOk_OnClick;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The adapter gets a one-element array holding the root, so the list always starts
            // from that single directory.
            _adapter = new RemoteFolderItemAdapter(Activity, _lstFolderList, new[] { _rootDirectory });
            _lstFolderList.SetLayoutManager(_layoutManagerRemoteFolders);
            _lstFolderList.SetAdapter(_adapter);
            // These handlers are attached to a new adapter on each resume, so the adapter from an
            // earlier resume no longer drives this dialog's UI.
            _adapter.OnItemSelected += Adapter_OnItemSelected;
            _adapter.OnItemExpanding += Adapter_OnItemExpanding;
            _adapter.OnItemExpanded += Adapter_OnItemExpanded;
            _adapter.Init();
        }

        private void Adapter_OnItemExpanded(object sender, Directory directory)
        {

            // Hides the overlay that Adapter_OnItemExpanding showed when this folder's expansion
            // began.
            ShowLoading(false);
        }

        private void Adapter_OnItemExpanding(object sender, Directory directory)
        {
            ShowLoading();
        }



        private void Adapter_OnItemSelected(object sender, RemoteFolderItemNode remoteFolderItemNode)
        {
            _selectedDirectory = remoteFolderItemNode.DirDetail;
            // Every selection replaces the previous one; Ok stays enabled afterwards.
            _btnOk.Enabled = true;
        }

        private void BtnOk_OnClick(object sender, EventArgs eventArgs)
        {
            // The dialog does not dismiss itself; the subscriber decides what to do with the
            // chosen directory and closes the dialog.
            OnOptionSelected?.Invoke(this, DialogResult.Ok, _selectedDirectory, _context);
        }

        private void BtnCancel_OnClick(object sender, EventArgs eventArgs)
        {
            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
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
                    args.Handled = true;
                    // Both key events are consumed so the system does not also cancel the dialog,
                    // and Cancel is sent once, on release.
                    if (args.Event.Action == KeyEventActions.Up)
                        OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
                }

            };
            return result;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Applies a size that SetSize stored before the layout existed, but only when both
            // width and height were set.
            if (_height != Int32.MinValue && _width != Int32.MinValue) SetSize(_width, _height);
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            // Reports Cancel for cancellations that go through the dialog's own cancel path rather
            // than the buttons or the Back key.
            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
        }
        #endregion

        #region Custom Code

        /// <summary>
        /// Sets the size of the dialog
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetSize(int width, int height)
        {
            // Before OnCreateView, the values are only remembered; OnStart applies them once the
            // layout exists.
            if (_layoutRemoteFolderBrowserDialog == null)
            {
                _width = width;
                _height = height;
                return;
            }
            // The edited parameters are assigned back so the view takes the new size.
            ViewGroup.LayoutParams headerParams = _layoutRemoteFolderBrowserDialog.LayoutParameters;
            headerParams.Width = width;
            headerParams.Height = height;
            _layoutRemoteFolderBrowserDialog.LayoutParameters = headerParams;
        }
        /// <summary>
        /// Sets the title of the dialog
        /// </summary>
        /// <param name="content"></param>
        public void SetTitle(string content)
        {
            // Before the view exists, the title is stored for OnCreateView and the saved state.
            if (_lblTitle == null)
            {
                _strTitle = content;
                return;
            }
            _lblTitle.Text = content;
        }
        /// <summary>
        /// Sets the text of the cancel button
        /// </summary>
        /// <param name="text"></param>
        public void SetButtonCancelText(string text)
        {
            // Before the view exists, the text is stored for OnCreateView and the saved state.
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
            // Before the view exists, the text is stored for OnCreateView and the saved state.
            if (_btnOk == null)
            {
                _strButtonOkText = text;
                return;
            }
            _btnOk.Text = text;
        }
        /// <summary>
        /// shows the loading indicator on the list
        /// </summary>
        private void ShowLoading(bool show = true)
        {
            // The change runs through RunOnUiThread so the adapter's expansion events can arrive
            // from any thread; if the fragment has no Activity, the null check skips the update.
            Activity?.RunOnUiThread(() =>
            {
                _layoutRemoteFolderListLoading.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                // A shown overlay is 80 percent opaque, so the list underneath stays faintly
                // visible; a hidden one gets alpha 0 as well as Gone.
                _layoutRemoteFolderListLoading.Alpha = show ? 0.8f : 0.0f;
            });
        }
        #endregion
    }
}
