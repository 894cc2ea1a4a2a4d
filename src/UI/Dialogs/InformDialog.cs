/*
 * Shows a dialog with a message and one button, and reports its closing through OnOkButtonPressed.
 * Callers may set the message and button text before or after the views exist: each setter keeps
 * the string in a field and also writes it to the view once that view is inflated. Those fields go
 * into the saved-state bundle, are read back on re-creation, and OnResume writes them into the
 * views again. The event is raised by the button, by release of the back key, and by cancel.
 */
namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
	using System;

	using global::Android.App;
	using global::Android.Content;
	using global::Android.Graphics.Drawables;
	using global::Android.OS;
	using global::Android.Views;
	using global::Android.Widget;

	using Utilities;

	public class InformDialog : CustomDialogFragment
	{
		private int _height = int.MinValue;
		private int _width = int.MinValue;

		/// <summary>
		/// Kept in fields rather than read from the views, so the text outlives the views and can
		/// be written to the saved-state bundle.
		/// </summary>
		private string _strMessage;
		private string _strBtnOkText;

		private TextView _lblMessage;
		private Button _btnOk;

		private LinearLayout _layoutLoadingDialog;

		public event EventHandler OnOkButtonPressed;

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			this.Dialog.Window.Attributes.WindowAnimations = Resource.Style.AnimationFitPhone;

			// Keys must match those written in OnSaveInstanceState; a missing key leaves any text
			// set earlier through SetMessage or SetButtonOkText untouched.
			if (savedInstanceState != null && savedInstanceState.ContainsKey("InformDialog.MessageText"))
			{
				this._strMessage = savedInstanceState.GetString("InformDialog.MessageText");
			}

			if (savedInstanceState != null && savedInstanceState.ContainsKey("InformDialog.OkButtonText"))
			{
				this._strBtnOkText = savedInstanceState.GetString("InformDialog.OkButtonText");
			}
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			// Null strings are not written, so after restore the key is absent and OnCreateView
			// falls back to an empty message and "OKAY".
			if (this._strMessage != null)
			{
				outState.PutString("InformDialog.MessageText", this._strMessage);
			}

			if (this._strBtnOkText != null)
			{
				outState.PutString("InformDialog.OkButtonText", this._strBtnOkText);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(global::Android.Graphics.Color.Transparent));
			// Requested here, before the dialog receives this view as its content; the transparent
			// window background lets only the inflated layout's own drawing show.
			this.Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

			var rootView = inflater.Inflate(Resource.Layout.DialogInformDialog, container, false);

			this._lblMessage = rootView.FindViewById<TextView>(Resource.Id.dialogInformDialog_lblMessageText);
			this._btnOk = rootView.FindViewById<Button>(Resource.Id.dialogInformDialog_btnOk);

			this._layoutLoadingDialog = rootView.FindViewById<LinearLayout>(Resource.Id.dialogInformDialog_linearLayoutLoadingDialog);

			Utilities.SetTypeface(this._lblMessage, Utilities.GetDefaultTypeface());
			Utilities.SetTypeface(this._btnOk, Utilities.GetDefaultTypeface());

			this._lblMessage.Text = this._strMessage ?? "";
			this._btnOk.Text = this._strBtnOkText ?? "OKAY";

			this._layoutLoadingDialog.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

			// The handler is attached to the freshly inflated button, so each created view gets
			// exactly one handler.
			this._btnOk.Click += (sender, args) =>
			{
				this.Dismiss();

				this.OnOkButtonPressed?.Invoke(this, args);
			};

			return rootView;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			Dialog dlg = base.OnCreateDialog(savedInstanceState);

			dlg.KeyPress += (sender, args) =>
			{
				// Only the key-up of Back is handled, so one press dismisses and notifies once
				// instead of on both down and up.
				if (args.KeyCode == Keycode.Back && args.Event.Action == KeyEventActions.Up)
				{
					this.Dismiss();

					// Fires once, when the back key is released and the dialog is dismissed.
					this.OnOkButtonPressed?.Invoke(this, args);
				}
			};

			return dlg;
		}

		public override void OnResume()
		{
			base.OnResume();

			// Rewritten here because OnActivityCreated, which reads the saved strings, runs after
			// OnCreateView has already filled the views.
			this._btnOk.Text = this._strBtnOkText ?? "OKAY";
			this._lblMessage.Text = this._strMessage;
		}

		public override void OnStart()
		{
			base.OnStart();

			if (this._height != int.MinValue && this._width != int.MinValue)
			{
				this.SetSize(this._width, this._height);
			}
		}

		public override void OnCancel(IDialogInterface dialog)
		{
			base.OnCancel(dialog);

			// Canceling the dialog raises the same event as the button, so listeners see every way
			// of closing alike.
			this.OnOkButtonPressed?.Invoke(this, EventArgs.Empty);
		}

		private void SetSize(int width, int height)
		{
			if (this._layoutLoadingDialog == null)
			{
				this._width = width;
				this._height = height;
			}
			else
			{
				var viewLayoutParams = this._layoutLoadingDialog.LayoutParameters;

				viewLayoutParams.Width = width;
				viewLayoutParams.Height = height;

				this._layoutLoadingDialog.LayoutParameters = viewLayoutParams;
			}
		}

		/// <summary>
		/// Before OnCreateView the label is null, so only the field is set and OnCreateView applies
		/// it later; afterwards the chained assignment updates the field and the label together.
		/// </summary>
		public void SetMessage(string content)
		{
			if (this._lblMessage == null)
			{
				this._strMessage = content;
			}
			else
			{
				this._lblMessage.Text = this._strMessage = content;
			}
		}

		public void SetButtonOkText(string text)
		{
			if (this._btnOk == null)
			{
				this._strBtnOkText = text;
			}
			else
			{
				this._btnOk.Text = this._strBtnOkText = text;
			}
		}
	}
}
