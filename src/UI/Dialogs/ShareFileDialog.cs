/*
 * Collects a sender name, a message and a receiver email address in a dialog, then reports the
 * outcome through OnOptionSelected: Ok with the three texts, or Cancel with nulls. Share is
 * enabled only while all three boxes hold non-whitespace text. Typed text survives re-creation in
 * steps: OnSaveInstanceState writes the boxes to the bundle, OnActivityCreated reads them into
 * pending string fields, and OnResume copies those values into any box still empty. Every exit
 * path clears the pending strings, and the sender name both defaults to and, on Share, is stored
 * as the preferred name.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class ShareFileDialog : CustomDialogFragment
    {
        public enum DialogResult
        {
            Ok,
            Cancel
        }

        public enum TorrentAddingMethod
        {
            AddMagnetUrl,
            UploadTorrentFile,
            None
        }

        private LinearLayout _layoutContainer;
        private EditText _txtUserName;
        private EditText _txtMessage;
        private EditText _txtReceiverEmailAddress;
        private Button _btnShare;
        private Button _btnCancel;
        /// <summary>
        /// Pending text to place in the boxes; set from saved state and cleared whenever the dialog
        /// reports a result.
        /// </summary>
        string _strUserName = "";
        string _strMessage = "";
        string _strReceiverEmailAddress = "";

        /// <summary>
        /// int.MinValue means no size is pending; SetSize fills these before the view exists, and
        /// OnStart applies them.
        /// </summary>
        private int _height = int.MinValue;
        private int _width = int.MinValue;

        /// <summary>
        /// On Cancel the name, message and address arguments are null.
        /// </summary>
        public delegate void OptionSelected(object sender, DialogResult result, string name, string message,
            string receiverEmailAddress);

        public event OptionSelected OnOptionSelected;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;

            // OnActivityCreated runs after OnCreateView, so values read here reach the boxes in
            // OnResume, not in OnCreateView.
            if (savedInstanceState == null)
                return;

            if (savedInstanceState.ContainsKey("ShareFileDialog.UserName"))
                _strUserName = savedInstanceState.GetString("ShareFileDialog.UserName");

            if (savedInstanceState.ContainsKey("ShareFileDialog.MessageText"))
                _strMessage = savedInstanceState.GetString("ShareFileDialog.MessageText");

            if (savedInstanceState.ContainsKey("ShareFileDialog.ReceiverEmailAddress"))
                _strReceiverEmailAddress = savedInstanceState.GetString("ShareFileDialog.ReceiverEmailAddress");
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // A key is written only for a view that exists, and OnActivityCreated reads each key
            // back only if it is present.
            if (_txtUserName?.Text != null)
                outState.PutString("ShareFileDialog.UserName", _txtUserName.Text);

            if (_txtMessage?.Text != null)
                outState.PutString("ShareFileDialog.MessageText", _txtMessage.Text);

            if (_txtReceiverEmailAddress?.Text != null)
                outState.PutString("ShareFileDialog.ReceiverEmailAddress", _txtReceiverEmailAddress.Text);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            Dialog.Window.SetBackgroundDrawable(new global::Android.Graphics.Drawables.ColorDrawable(global::Android.Graphics.Color.Transparent));
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            View view = inflater.Inflate(Resource.Layout.DialogCreateFileObject, container, false);

            _layoutContainer = view.FindViewById<LinearLayout>(Resource.Id.CreateFileObjectDialogContainer);
            _txtUserName = view.FindViewById<EditText>(Resource.Id.CreateFileObjectDialogFileNameTextField);
            _txtMessage = view.FindViewById<EditText>(Resource.Id.CreateFileObjectDialogDirectoryNameTextField);
            _txtReceiverEmailAddress = view.FindViewById<EditText>(Resource.Id.ShareFileDialogReceiverEmailAddressField);
            _btnShare = view.FindViewById<Button>(Resource.Id.CreateFileObjectDialogCreateButton);
            _btnCancel = view.FindViewById<Button>(Resource.Id.CreateFileObjectDialogCancelButton);
            Utilities.Utilities.SetTypeface(view, Utilities.Utilities.GetDefaultTypeface());
            _layoutContainer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // The handlers below are attached before the texts are set, so the assignments that
            // follow recompute this flag too.
            _btnShare.Enabled = !string.IsNullOrWhiteSpace(_txtUserName.Text)
                                    && !string.IsNullOrWhiteSpace(_txtMessage.Text)
                                    && !string.IsNullOrWhiteSpace(_txtReceiverEmailAddress.Text);
            _txtUserName.TextChanged += TxtUserNameOnTextChanged;
            _txtReceiverEmailAddress.TextChanged += TxtUserNameOnTextChanged;
            _txtMessage.TextChanged += TxtUserNameOnTextChanged;

            // An empty or whitespace pending name falls back to the stored preferred name.
            _txtUserName.Text = string.IsNullOrWhiteSpace(_strUserName) ? Utilities.Utilities.GetPreferredName() : _strUserName;
            _txtMessage.Text = _strMessage;
            _txtReceiverEmailAddress.Text = _strReceiverEmailAddress;


            try
            {
                // Opens the keypad on the name box if it is empty, otherwise on the message box;
                // any exception is swallowed so the dialog still opens.
                Utilities.Utilities.LaunchKeypad(Context, string.IsNullOrEmpty(_txtUserName.Text) ? _txtUserName : _txtMessage, false);
            }
            catch
            {
            }

            _btnShare.Click += BtnShare_Click;
            _btnCancel.Click += BtnCancel_Click;

            return view;
        }

        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            // Every key press clears the pending strings, while only Back also reports Cancel.
            dialog.KeyPress += (sender, args) =>
            {
                _strUserName = "";
                _strMessage = "";
                _strReceiverEmailAddress = "";

                if(args.KeyCode == Keycode.Back)
                    OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, null, null);
            };
            return dialog;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Applies a size that SetSize stored before the view existed.
            if (_height != int.MinValue && _width != int.MinValue)
                SetSize(_width, _height);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Fills only empty fields with the pending values, so typed text is kept on resume.
            if (_txtUserName != null && string.IsNullOrEmpty(_txtUserName.Text))
                _txtUserName.Text = string.IsNullOrWhiteSpace(_strUserName) ? Utilities.Utilities.GetPreferredName() : _strUserName;

            if(_txtMessage != null && string.IsNullOrEmpty(_txtMessage.Text))
                _txtMessage.Text = _strMessage;

            if(_txtReceiverEmailAddress != null && string.IsNullOrEmpty(_txtReceiverEmailAddress.Text))
                _txtReceiverEmailAddress.Text = _strReceiverEmailAddress;
        }

        /// <summary>
        /// Cancelling clears the pending text and reports Cancel with null values.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);

            _strUserName = "";
            _strMessage = "";
            _strReceiverEmailAddress = "";

            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, null, null);
        }

        private void BtnShare_Click(object sender, EventArgs e)
        {
            _strUserName = "";
            _strMessage = "";
            _strReceiverEmailAddress = "";

            // The name is saved as the preferred name, which later prefills the name box.
            Utilities.Utilities.SetPreferredName(_txtUserName.Text);
            OnOptionSelected?.Invoke(this, DialogResult.Ok, _txtUserName.Text, _txtMessage.Text, _txtReceiverEmailAddress.Text);
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            _strUserName = "";
            _strMessage = "";
            _strReceiverEmailAddress = "";

            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, null, null);
        }

        private void TxtUserNameOnTextChanged(object sender, global::Android.Text.TextChangedEventArgs textChangedEventArgs)
        {
            _btnShare.Enabled = !string.IsNullOrWhiteSpace(_txtUserName.Text)
                                && !string.IsNullOrWhiteSpace(_txtMessage.Text)
                                && !string.IsNullOrWhiteSpace(_txtReceiverEmailAddress.Text);
        }

        /// <summary>
        /// Before OnCreateView the size is only stored for OnStart; afterwards the container's
        /// layout parameters change immediately.
        /// </summary>
        public void SetSize(int width, int height)
        {
            if (_layoutContainer == null)
            {
                _width = width;
                _height = height;
                return;
            }

            var parameters = _layoutContainer.LayoutParameters;
            parameters.Width = width;
            parameters.Height = height;
            _layoutContainer.LayoutParameters = parameters;
        }
    }
}
