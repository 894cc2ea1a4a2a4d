/*
 * Shows a dialog with a message, a text box and Cancel/OK buttons, and reports the choice through
 * OnOptionSelected together with the entered text and an opaque object the caller handed to Show.
 * The message, input and button captions live in string fields, so setters may be called before
 * the views exist. OnCreateView and OnResume then push those strings into the views, and
 * OnSaveInstanceState and OnActivityCreated carry them across recreation through a Bundle. A
 * requested size is held the same way until OnStart. Cancel is reported from the Cancel button,
 * from the Back key's release, and from OnCancel.
 */
using System;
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
    public class InputDialog : CustomDialogFragment
    {
        /// <summary>
        /// inputText is null for Cancel and the trimmed box text for Ok; context is whatever object
        /// was passed to the last Show overload, returned unchanged.
        /// </summary>
        public delegate void OptionSelected(object sender, DialogResult result, string inputText, object context);
        public event OptionSelected OnOptionSelected;
        public enum DialogResult { Ok = 0, Cancel = 1 };
        public enum SelectionHighlightType { AsFile = 0, Normal = 1 }

        /// <summary>
        /// These strings are the source of truth while the views are null; OnResume copies them
        /// into the views, substituting defaults for null captions.
        /// </summary>
        private string _strMessage;
        private string _strInput;
        private string _strButtonCancelText;
        private string _strButtonOkText;
        /// <summary>
        /// Read by SetInputText's switch; its default value is AsFile, since that member is 0.
        /// </summary>
        private SelectionHighlightType _highlightType;

        private TextView _lblMessage;
        private EditText _txtInput;
        private Button _btnCancel;
        private Button _btnOk;
        private LinearLayout _layoutLoadingDialog;

        /// <summary>
        /// Set by both Show overloads before the base call, so every later OnOptionSelected carries
        /// it; never read otherwise.
        /// </summary>
        private object _context;
        /// <summary>
        /// int.MinValue marks "no pending size"; OnStart applies a stored size only when neither
        /// value is still the sentinel.
        /// </summary>
        private int _height = int.MinValue, _width = int.MinValue;


        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_animation_fade;

            if (savedInstanceState == null)
                return;

            // In the fragment lifecycle this runs after OnCreateView, so restored values reach the
            // views only when OnResume reapplies them.
            if (savedInstanceState.ContainsKey("InputDialog.MessageText"))
                _strMessage = savedInstanceState.GetString("InputDialog.MessageText");

            if (savedInstanceState.ContainsKey("InputDialog.CurrentInput"))
                _strInput = savedInstanceState.GetString("InputDialog.CurrentInput");

            if (savedInstanceState.ContainsKey("InputDialog.CancelButtonText"))
                _strButtonCancelText = savedInstanceState.GetString("InputDialog.CancelButtonText");

            if (savedInstanceState.ContainsKey("InputDialog.OkButtonText"))
                _strButtonOkText = savedInstanceState.GetString("InputDialog.OkButtonText");
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Saves the live box text rather than _strInput; the null-conditional skips it when
            // the view was never created.
            if (_txtInput?.Text != null)
                outState.PutString("InputDialog.CurrentInput", _txtInput.Text);

            if (_strMessage != null)
                outState.PutString("InputDialog.MessageText", _strMessage);

            if (_strButtonCancelText != null)
                outState.PutString("InputDialog.CancelButtonText", _strButtonCancelText);

            if (_strButtonOkText != null)
                outState.PutString("InputDialog.OkButtonText", _strButtonOkText);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            View dialogView = inflater.Inflate(Resource.Layout.MessageInputDialog, container, false);

            _lblMessage = dialogView.FindViewById<TextView>(Resource.Id.lblMessage);
            _txtInput = dialogView.FindViewById<EditText>(Resource.Id.txtInput);
            _btnCancel = dialogView.FindViewById<Button>(Resource.Id.btnCancel);
            _btnOk = dialogView.FindViewById<Button>(Resource.Id.btnOk);
            _layoutLoadingDialog = dialogView.FindViewById<LinearLayout>(Resource.Id.layoutLoadingDialog);

            Utilities.Utilities.SetTypeface(_lblMessage, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_txtInput, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_btnCancel, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_btnOk, Utilities.Utilities.GetDefaultTypeface());

            Utilities.Utilities.LaunchKeypad(inflater.Context, _txtInput, false);

            // set the information
            _lblMessage.Text = _strMessage ?? "";
            _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            _btnOk.Text = _strButtonOkText ?? "OKAY";
            // Runs before the TextChanged handler is attached below, so this first fill does not
            // update the OK button's enabled state.
            SetInputText(_strInput ?? "",SelectionHighlightType.Normal);

            // make sure the layout is the proper size
            _layoutLoadingDialog.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

            // attach event-handlers
            _txtInput.TextChanged += delegate { _btnOk.Enabled = _txtInput.Text.Trim().Length > 0; _strInput = _txtInput.Text; };
            // Clearing _strInput after the event means a later OnResume puts an empty box back
            // instead of the abandoned text.
            _btnCancel.Click += delegate { OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
                                                _strInput = "";};
            // The TextChanged handler keeps OK disabled while the trimmed text is empty, e.g. "
            // " gives length 0.
            _btnOk.Click += delegate { OnOptionSelected?.Invoke(this, DialogResult.Ok, _txtInput.Text.Trim(), _context);
                                                _strInput = "";};

            // Pre-selects existing text so typing replaces it.
            if (_txtInput.Text.Length > 0)
                _txtInput.SelectAll();

            return dialogView;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            dialog.KeyPress += (sender, args) => {
                if (args.KeyCode == Keycode.Back)
                {
                    // Reports only on key release (Up), so one press and release of Back raises a
                    // single Cancel.
                    if (args.Event.Action == KeyEventActions.Up)
                    {
                        OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
                        _strInput = "";
                    }
                }
                else
                {
                    // Other keys are marked unhandled so the dialog processes them as usual.
                    args.Handled = false;
                }
            };

            // Asks for the soft keyboard to be shown when the dialog window takes focus.
            dialog.Window.SetSoftInputMode(SoftInput.StateVisible);

            return dialog;
        }

        public override void OnResume()
        {
            base.OnResume();

            // allow all the fields to be changed even while the control is invisible
            if (_lblMessage != null) _lblMessage.Text = _strMessage ?? "";
            if (_btnCancel != null) _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            if (_btnOk != null) _btnOk.Text = _strButtonOkText ?? "OKAY";
            // Trims, e.g. "  abc " becomes "abc"; assigning Text fires TextChanged, which rewrites
            // _strInput with the trimmed value and recomputes OK's enabled state.
            if (_txtInput != null) _txtInput.Text = _strInput?.Trim() ?? "";
        }

        /// <summary>
        /// Shows the DialogFragment on the screen
        /// </summary>
        /// <param name="fragmentManager">An instance of FragmentManager</param>
        /// <param name="tag">String value to uniquely identify this Fragment</param>
        public void Show(FragmentManager fragmentManager, string tag, object context)
        {
            this._context = context;
            base.Show(fragmentManager, tag);
        }

        /// <summary>
        /// Shows the DialogFragment on the screen
        /// </summary>
        /// <param name="fragmentTransaction">An instance of FragmentTransaction</param>
        /// <param name="tag">String value to uniquely identify this Fragment</param>
        /// <returns>Integer value to uniquely identify this Fragment</returns>
        public int Show(FragmentTransaction fragmentTransaction, string tag, object context)
        {
            this._context = context;
            return base.Show(fragmentTransaction, tag);
        }

        public override void OnStart()
        {
            base.OnStart();

            // resize the layout
            if (_height != int.MinValue && _width != int.MinValue) SetSize(_width, _height);
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);

            // Clears the box and _strInput first, so a recreated dialog starts empty.
            SetInputText("");

            // invoke the event
            OnOptionSelected?.Invoke(this, DialogResult.Cancel, null, _context);
        }

        /// <summary>
        /// Sets the size of the custom dialog
        /// </summary>
        /// <param name="width">An integer that specifies the width of the dialog</param>
        /// <param name="height">An integer that specifies the height of the dialog</param>
        public void SetSize(int width, int height)
        {
            // make sure that the dialog exists
            if (_layoutLoadingDialog == null) {
                // Called before OnCreateView; OnStart applies these once the layout exists.
                _width = width;
                _height = height;
                return;
            }

            // use the dialog's layout parameters to change the controls size
            var layout = _layoutLoadingDialog.LayoutParameters;
            layout.Width = width;
            layout.Height = height;
            _layoutLoadingDialog.LayoutParameters = layout;
        }

        /// <summary>
        /// Stores the text when the box does not exist yet; otherwise writes it and selects part of
        /// it if it is non-empty.
        /// </summary>
        public void SetInputText(string inputText = null, SelectionHighlightType highlightType = SelectionHighlightType.Normal)
        {
            // if the object doesnt exist, we store the information until the next refresh takes place
            if (_txtInput == null)
            {
                _strInput = inputText;
                _highlightType = highlightType;
                return;
            }

            // update the information
            _strInput = inputText;
            _txtInput.Text = inputText;

            // A null Text lifts the comparison to false, so no selection is attempted.
            if (_txtInput?.Text?.Length > 0)
            {
                // The switch reads the stored _highlightType, not the highlightType parameter; the
                // field is assigned only on the branch above that runs while the box is null.
                switch (_highlightType)
                {
                    case SelectionHighlightType.Normal:
                        _txtInput.SelectAll();
                        break;
                    case SelectionHighlightType.AsFile:
                        // Posted so the selection is made on a later pass of the view's message
                        // queue, after the new text has been applied.
                        _txtInput.Post(() => {
                            // Selects up to the last period, e.g. "movie.part1.mkv" gives 11 and
                            // selects "movie.part1"; with no period, "readme" selects all 6
                            // characters.
                            int nPeriodPos = _txtInput.Text.Contains(".") ? _txtInput.Text.LastIndexOf(".", StringComparison.Ordinal) : _txtInput.Text.Length;
                            _txtInput?.SetSelection(0, nPeriodPos);
                        });
                        break;
                }
            }
        }

        public void SetMessage(string content)
        {
            // if the object doesnt exist, we store the information until the next refresh takes place
            if (_lblMessage == null)
            {
                _strMessage = content;
                return;
            }

            // The chained assignment gives _strMessage the content argument itself.
            _strMessage = _lblMessage.Text = content;
        }

        public void SetButtonCancelText(string text)
        {
            // if the object doesnt exist, we store the information until the next refresh takes place
            if (_btnCancel == null)
            {
                _strButtonCancelText = text;
                return;
            }

            _strButtonCancelText = _btnCancel.Text = text;
        }

        public void SetButtonOkText(string text)
        {
            // if the object doesnt exist, we store the information until the next refresh takes place
            if (_btnOk == null)
            {
                _strButtonOkText = text;
                return;
            }

            _strButtonOkText = _btnOk.Text = text;
        }
    }
}
