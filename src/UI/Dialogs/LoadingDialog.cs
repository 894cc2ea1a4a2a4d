using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    /// <summary>
    /// Non-cancellable dialog that shows a title and message while work is running; remove it with
    /// Hide.
    /// </summary>
    internal class LoadingDialog : CustomDialogFragment
    {
        private object _context;

        private string _strTitle;
        private string _strContent;

        private TextView _lblTitle;
        private TextView _lblContent;
        private LinearLayout _layoutLoadingDialog;

        /// <summary>
        /// int.MinValue marks that no early size request is pending.
        /// </summary>
        private int _height = int.MinValue, _width = int.MinValue;


        /// <summary>
        /// Restores title and message after recreation; key names must match OnSaveInstanceState.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_animation_fade;

            if ((savedInstanceState != null) && savedInstanceState.ContainsKey("LoadingDialog.MessageText"))
                _strContent = savedInstanceState.GetString("LoadingDialog.MessageText");

            if ((savedInstanceState != null) && savedInstanceState.ContainsKey("LoadingDialog.TitleText"))
                _strTitle = savedInstanceState.GetString("LoadingDialog.TitleText");
        }

        /// <summary>
        /// Stores title and content so a recreated dialog shows the same text.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            if (_strContent != null)
                outState.PutString("LoadingDialog.MessageText", _strContent);

            if (_strTitle != null)
                outState.PutString("LoadingDialog.TitleText", _strTitle);

            base.OnSaveInstanceState(outState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            View dialogView = inflater.Inflate(Resource.Layout.LoadingDialog, container, false);

            _lblTitle = dialogView.FindViewById<TextView>(Resource.Id.lblTitle);
            _lblContent = dialogView.FindViewById<TextView>(Resource.Id.lblContent);
            _layoutLoadingDialog = dialogView.FindViewById<LinearLayout>(Resource.Id.loadingDialogLayout);

            Utilities.Utilities.SetTypeface(_lblTitle, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_lblContent, Utilities.Utilities.GetDefaultTypeface());

            // set the information
            _lblTitle.Text = _strTitle ?? "";
            _lblContent.Text = _strContent ?? "";

            // make the dialog non-cancellable
            Cancelable = false;

            // make sure the layout is the proper size
            _layoutLoadingDialog.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

            return dialogView;
        }

        public override void OnResume()
        {
            base.OnResume();

            // allow all the fields to be changed even while the control is invisible
            if (_lblTitle != null) _lblTitle.Text = _strTitle;
            if (_lblContent != null) _lblContent.Text = _strContent;

            // Sizing needs the Activity for the screen metrics, so it is skipped while detached.
            if (_lblTitle != null && _lblContent != null && Activity != null)
            {
                // prepare a few variables
                DisplayMetrics dsMetrics = Activity.Resources.DisplayMetrics;

                // Width is six sevenths of the screen, e.g. 1400 px gives 1200 px.
                SetSize(6 * dsMetrics.WidthPixels / 7, ViewGroup.LayoutParams.WrapContent);
            }
        }

        /// <summary>
        /// Dismisses the dialog from the screen by removing the fragment
        /// </summary>
        /// <param name="manager">An instance of FragmentManager</param>
        public void Hide(FragmentManager manager)
        {
            try
            {
                FragmentTransaction removeTransaction = manager.BeginTransaction();
                removeTransaction.Remove(this);
                removeTransaction.CommitAllowingStateLoss();
            }
            catch { }
        }

        public override void OnStart()
        {
            base.OnStart();

            // resize the layout
            if(_height != int.MinValue && _width != int.MinValue)
                SetSize(_width, _height);
        }

        /// <summary>
        /// Sets the size of the custom dialog
        /// </summary>
        /// <param name="width">An integer that specifies the width of the dialog</param>
        /// <param name="height">An integer that specifies the height of the dialog</param>
        public void SetSize(int width, int height)
        {
            // make sure that the dialog exists
            if (_layoutLoadingDialog == null) { _width = width; _height = height; return; }

            // use the dialog's layout parameters to change the controls size
            var layout = _layoutLoadingDialog.LayoutParameters;
            layout.Width = width;
            layout.Height = height;
            _layoutLoadingDialog.LayoutParameters = layout;
        }

        /// <summary>
        /// Stores the title for OnResume and the saved state, and shows it at once when the label
        /// exists.
        /// </summary>
        public void SetTitle(string title)
        {
            // if the object doesnt exist, we store the information until the next refresh takes place
            if (_lblTitle == null)
            {
                _strTitle = title;
                return;
            }

            _lblTitle.Text = _strTitle = title;
        }

        public void SetContent(string content)
        {
            // if the object doesnt exist, we store the information until the next refresh takes place
            if (_lblContent == null)
            {
                _strContent = content;
                return;
            }

            _lblContent.Text = _strContent = content;
        }

    }
}
