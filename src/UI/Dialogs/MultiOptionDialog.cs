/*
 * Shows a message above a single-choice list of radio buttons with Cancel and Ok buttons, and
 * reports the outcome through OnOptionSelected with the chosen index, or -1 for Cancel. Callers
 * configure it through the Set methods, which always keep the value in a field and update a view
 * only once it exists. OnCreateView and OnResume then push the stored values into the views. The
 * message, button texts, options and selected index go into the instance-state bundle and are read
 * back in OnActivityCreated, so they survive recreation. A size requested before the layout exists
 * is held in _width and _height and applied in OnStart.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class MultiOptionDialog : CustomDialogFragment
    {
        private string _strMessage;
        private string[] _strOptions;
        private string _strButtonCancelText;
        private string _strButtonOkText;

        /// <summary>
        /// Index of the option to check, where -1 means none. SetOptions resets it to -1, so code
        /// that rebuilds the list copies it first.
        /// </summary>
        private int _selectedOption;

        private TextView _lblMessage;

        private Button _btnCancel;
        private Button _btnOk;

        private RadioGroup _rgrMultipleOptions;

        private LinearLayout _layoutLoadingDialog;
        private LinearLayout _layoutOptionContainer;

        /// <summary>
        /// Passed back unchanged as the last argument of every OnOptionSelected call.
        /// </summary>
        private object _context;

        /// <summary>
        /// int.MinValue marks a size that was never requested; OnStart applies the pair only when
        /// both were set.
        /// </summary>
        private int _height = int.MinValue;
        private int _width = int.MinValue;

        public enum DialogResult
        {
            Ok,
            Cancel
        }

        /// <summary>
        /// selectedOption is -1 whenever result is Cancel.
        /// </summary>
        public delegate void OptionSelected(object sender, DialogResult result, int selectedOption, object context);

        public event OptionSelected OnOptionSelected;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;

            // Restored values only reach the fields here. OnActivityCreated runs after
            // OnCreateView, so OnResume is what writes them into the views.
            if (savedInstanceState != null)
            {
                if (savedInstanceState.ContainsKey("MultiOptionDialog.MessageText"))
                    _strMessage = savedInstanceState.GetString("MultiOptionDialog.MessageText");

                if (savedInstanceState.ContainsKey("MultiOptionDialog.CancelButtonText"))
                    _strButtonCancelText = savedInstanceState.GetString("MultiOptionDialog.CancelButtonText");

                if (savedInstanceState.ContainsKey("MultiOptionDialog.OkButtonText"))
                    _strButtonOkText = savedInstanceState.GetString("MultiOptionDialog.OkButtonText");

                if (savedInstanceState.ContainsKey("MultiOptionDialog.SelectedOption"))
                    _selectedOption = savedInstanceState.GetInt("MultiOptionDialog.SelectedOption");

                if (savedInstanceState.ContainsKey("MultiOptionDialog.AvailableOptions"))
                    _strOptions = savedInstanceState.GetStringArray("MultiOptionDialog.AvailableOptions");
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Null fields are left out, so after a restore the ?? defaults in OnCreateView and
            // OnResume still apply.
            if (_strMessage != null)
            {
                outState.PutString("MultiOptionDialog.MessageText", _strMessage);
            }
            if (_strButtonCancelText != null)
            {
                outState.PutString("MultiOptionDialog.CancelButtonText", _strButtonCancelText);
            }
            if (_strButtonOkText != null)
            {
                outState.PutString("MultiOptionDialog.OkButtonText", _strButtonOkText);
            }
            if (_strOptions != null)
            {
                outState.PutStringArray("MultiOptionDialog.AvailableOptions", _strOptions);
            }

            // Reads the checked radio button rather than the field, so a choice made by tapping is
            // saved; the assignment also keeps _selectedOption in step with it.
            outState.PutInt("MultiOptionDialog.SelectedOption", _selectedOption = GetSelectedOption());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The transparent window background lets the layout's own background show. The title
            // feature is requested before any content is set.
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(global::Android.Graphics.Color.Transparent));
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            var view = inflater.Inflate(Resource.Layout.FragmentDialogMultiOption, container, false);

            // Copied now because SetOptions below resets _selectedOption to -1.
            var optionToSelect = _selectedOption;

            _lblMessage = view.FindViewById<TextView>(Resource.Id.lblMessage);

            _btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);
            _btnOk = view.FindViewById<Button>(Resource.Id.btnOk);

            _rgrMultipleOptions = view.FindViewById<RadioGroup>(Resource.Id.rgrMultipleOptions);

            _layoutLoadingDialog = view.FindViewById<LinearLayout>(Resource.Id.layoutLoadingDialog);

            _layoutOptionContainer = view.FindViewById<LinearLayout>(Resource.Id.layoutOptionContainer);

            Utilities.Utilities.SetTypeface(_lblMessage, Utilities.Utilities.GetDefaultTypeface());

            Utilities.Utilities.SetTypeface(_btnCancel, Utilities.Utilities.GetDefaultTypeface());
            Utilities.Utilities.SetTypeface(_btnOk, Utilities.Utilities.GetDefaultTypeface());

            _lblMessage.Text = _strMessage ?? "";

            _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            _btnOk.Text = _strButtonOkText ?? "OKAY";

            // With no option list the group stays empty, which leaves Ok disabled.
            SetOptions(_strOptions ?? new string[] { });

            SetSelectedOption(_selectedOption = optionToSelect);

            // Starts as wrap-content; a later SetSize call replaces these parameters.
            _layoutLoadingDialog.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

            // From here on, every change of the checked button re-evaluates whether Ok is enabled.
            _rgrMultipleOptions.CheckedChange += RgrMultipleOptions_OnCheckedChange;

            // Neither button dismisses the dialog itself. The subscriber gets Cancel with index
            // -1, or Ok with the index that is checked at that moment.
            _btnCancel.Click += (sender, args) =>
            {
                OnOptionSelected?.Invoke(this, DialogResult.Cancel, -1, _context);
            };
            _btnOk.Click += (sender, args) =>
            {
                OnOptionSelected?.Invoke(this, DialogResult.Ok, GetSelectedOption(), _context);
            };

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Captured before SetOptions resets it. Checking the button again after the rebuild
            // fires CheckedChange, which re-enables Ok after SetOptions disabled it.
            var optionIndexToSelect = _selectedOption;

            if (_lblMessage != null)
            {
                _lblMessage.Text = _strMessage ?? "";
            }
            if (_btnCancel != null)
            {
                _btnCancel.Text = _strButtonCancelText ?? "CANCEL";
            }
            if (_btnOk != null)
            {
                _btnOk.Text = _strButtonOkText ?? "OKAY";
            }
            // The group is rebuilt only when the views exist.
            if (_layoutOptionContainer != null)
            {
                SetOptions(_strOptions ?? new string[] { });
            }

            // -1 means nothing was chosen, so the rebuilt group is left unchecked.
            if (optionIndexToSelect != -1)
            {
                SetSelectedOption(optionIndexToSelect);
            }
        }

        private void RgrMultipleOptions_OnCheckedChange(object sender, RadioGroup.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            // CheckedRadioButtonId is -1 when no button is checked, so Ok can be used only while
            // some option is checked.
            _btnOk.Enabled = _rgrMultipleOptions.CheckedRadioButtonId != -1;
        }

        /// <summary>
        /// Returns the position of the first checked child, or -1 when none is checked or the group
        /// is empty. For options A, B, C with B checked it returns 1. The cast requires every child
        /// to be a RadioButton, as SetOptions creates them.
        /// </summary>
        public int GetSelectedOption()
        {
            for (var i = 0; i < _rgrMultipleOptions.ChildCount; i++)
            {
                var radioButton = (RadioButton)_rgrMultipleOptions.GetChildAt(i);

                if (radioButton.Checked)
                {
                    return i;
                }
            }

            return -1;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            dialog.KeyPress += (sender, args) =>
            {
                // Every key event is passed on, so Back cancels the dialog and OnCancel reports
                // Cancel once.
                args.Handled = false;
            };

            return dialog;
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

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);

            // Reported after the base handling, with index -1 as for the Cancel button.
            OnOptionSelected?.Invoke(this, DialogResult.Cancel, -1, _context);
        }

        /// <summary>
        /// Before OnCreateView the size is only remembered for OnStart. Afterwards it is written
        /// straight into the root layout's parameters and not stored.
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
        /// The index is stored even when the views are not ready. GetChildAt returns null for -1 or
        /// for an index past the last option, so nothing new gets checked.
        /// </summary>
        public void SetSelectedOption(int selectedOption)
        {
            _selectedOption = selectedOption;

            if (_rgrMultipleOptions != null && Context != null)
            {
                var selectedRadioButton = _rgrMultipleOptions.GetChildAt(selectedOption) as RadioButton;

                if (selectedRadioButton != null)
                {
                    selectedRadioButton.Checked = true;
                }
            }
        }
        
        /// <summary>
        /// Replaces the option list and clears the selection. When the views exist, Ok is disabled
        /// and the group is emptied and refilled with one single-line radio button per string, cut
        /// with an end ellipsis. Otherwise the list is only stored for OnCreateView or OnResume. An
        /// empty array leaves an empty group with Ok disabled.
        /// </summary>
        public void SetOptions(params string[] options)
        {
            _strOptions = options;

            _selectedOption = -1;

            if (_layoutOptionContainer != null && Context != null)
            {
                _btnOk.Enabled = false;

                _rgrMultipleOptions.RemoveAllViewsInLayout();

                foreach (var option in options)
                {
                    var newRadioButton = new RadioButton(Context)
                    {
                        Text = option,
                        Ellipsize = TextUtils.TruncateAt.End
                    };

                    newRadioButton.SetPadding(0, 10, 0, 10);

                    newRadioButton.SetSingleLine();
                    newRadioButton.SetMaxLines(1);

                    newRadioButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);

                    newRadioButton.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;

                    _rgrMultipleOptions.AddView(newRadioButton);

                    _rgrMultipleOptions.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
                }

                Utilities.Utilities.SetTypeface(_layoutOptionContainer, Utilities.Utilities.GetDefaultTypeface());
            }
        }

        /// <summary>
        /// Always stores the text so OnResume and instance saving use it, and also shows it when
        /// the label exists. The two button-text setters below follow the same pattern.
        /// </summary>
        public void SetMessage(string content)
        {
            if (_lblMessage == null)
            {
                _strMessage = content;

                return;
            }

            _strMessage = _lblMessage.Text = content;
        }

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
