using System;
using System.Text;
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
using Android.Text;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    /// <summary>
    /// Two-button confirmation dialog that reports which button was pressed, or BackButton when it
    /// was dismissed.
    /// </summary>
    public class ConfirmDialog : CustomDialogFragment
    {

        public event EventHandler<DialogResult> OnOptionSelected;
        /// <summary>
        /// BackButton covers both the Back key and any other cancel of the dialog.
        /// </summary>
        public enum DialogResult { Button1=0, Button2=1, BackButton=2};

        private string _strMessage;
        private string _strButton1Text;
        private string _strButton2Text;

        private TextView _lblmessage;
        private Button _btnButton1;
        private Button _btnButton2;
        private LinearLayout _layoutLoadingDialog;

        /// <summary>
        /// int.MinValue marks that no early size request is pending.
        /// </summary>
        private int _height = int.MinValue, _width = int.MinValue;


        /// <summary>
        /// Restores the message and button texts after recreation; keys must match
        /// OnSaveInstanceState.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_animation_fade;

            if (savedInstanceState == null)
                return;

            // Keys are only present when the value was non-null at save time.
            if (savedInstanceState.ContainsKey("ConfirmDialog.MessageText"))
                _strMessage = savedInstanceState.GetString("ConfirmDialog.MessageText");

            if (savedInstanceState.ContainsKey("ConfirmDialog.Button1Text"))
                _strButton1Text = savedInstanceState.GetString("ConfirmDialog.Button1Text");

            if (savedInstanceState.ContainsKey("ConfirmDialog.Button2Text"))
                _strButton2Text = savedInstanceState.GetString("ConfirmDialog.Button2Text");
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (_strMessage != null)
                outState.PutString("ConfirmDialog.MessageText", _strMessage);

            if (_strButton1Text != null)
                outState.PutString("ConfirmDialog.Button1Text", _strButton1Text);

            if (_strButton2Text != null)
                outState.PutString("ConfirmDialog.Button2Text", _strButton2Text);
        }

        /// <summary>
        /// Builds the view from stored values so setters called before showing take effect.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            // The layout resource name is used as it stands in the resources.
            View dialogView = inflater.Inflate(Resource.Layout.ComfirmDialog, container, false);

            _lblmessage = dialogView.FindViewById<TextView>(Resource.Id.lblMessage);
            _btnButton1 = dialogView.FindViewById<Button>(Resource.Id.btnButton1);
            _btnButton2 = dialogView.FindViewById<Button>(Resource.Id.btnButton2);
            _layoutLoadingDialog = dialogView.FindViewById<LinearLayout>(Resource.Id.layoutLoadingDialog);

            Utilities.Utilities.SetTypeface(_lblmessage, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_btnButton1, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_btnButton2, Utilities.Utilities.GetDefaultTypeface());

            _lblmessage.Text = _strMessage ?? "";
            // The defaults are written back to the fields so OnResume and the saved state see them
            // too.
            _btnButton1.Text = _strButton1Text = _strButton1Text ?? "CANCEL";
            _btnButton2.Text = _strButton2Text = _strButton2Text ?? "OKAY";

            // make sure the layout is the proper size
            _layoutLoadingDialog.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

            // attach event-handlers
            _btnButton1.Click += delegate { OnOptionSelected?.Invoke(this, DialogResult.Button1); };
            _btnButton2.Click += delegate { OnOptionSelected?.Invoke(this, DialogResult.Button2); };

            return dialogView;
        }

        /// <summary>
        /// Reapplies texts and widens the dialog each time it comes back to the screen.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // allow all the fields to be changed even while the control is invisible
            _lblmessage.Text = _strMessage;
            _btnButton1.Text = _strButton1Text;
            _btnButton2.Text = _strButton2Text;

            if (_lblmessage != null && _btnButton1 != null && _btnButton2 != null && Activity != null)
            {
                // prepare a few variables
                DisplayMetrics dsMetrics = Activity.Resources.DisplayMetrics;

                // Width is six sevenths of the screen, e.g. 1080 px wide gives 925 px; height
                // follows the content.
                SetSize(6 * dsMetrics.WidthPixels / 7, ViewGroup.LayoutParams.WrapContent);
            }
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            // Reports BackButton on release of the Back key only when the dialog cannot cancel;
            // the key is still passed on, so a cancelable dialog reports through OnCancel.
            dialog.KeyPress += (sender, args) => { args.Handled = false; if (args.KeyCode == Keycode.Back && args.Event.Action == KeyEventActions.Up && !Cancelable) { OnOptionSelected?.Invoke(this, DialogResult.BackButton); } };

            return dialog;
        }

        public override void OnStart()
        {
            base.OnStart();

            // resize the layout
            if (_height != int.MinValue && _width != int.MinValue)
                SetSize(_width, _height);
        }

        /// <summary>
        /// Cancel by touch outside or Back reports BackButton.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);

            // invoke the event
            OnOptionSelected?.Invoke(this, DialogResult.BackButton);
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

        public void SetMessage(string content)
        {
            // if the object doesnt exist, we store the information until the next refresh takes place
            if (_lblmessage == null)
            {
                _strMessage = content;
                return;
            }

            // Updates both label and field so later resumes keep the new message.
            _lblmessage.Text = _strMessage = content;
        }

        public void SetButton1Text(string text)
        {
            // if the object doesnt exist, we store the information until the next refresh takes place
            if (_btnButton1 == null)
            {
                _strButton1Text = text;
                return;
            }

            _btnButton1.Text = _strButton1Text = text;
        }

        public void SetButton2Text(string text)
        {
            // if the object doesnt exist, we store the information until the next refresh takes place
            if (_btnButton2 == null)
            {
                _strButton2Text = text;
                return;
            }

            _btnButton2.Text = _strButton2Text = text;
        }
    }
}
