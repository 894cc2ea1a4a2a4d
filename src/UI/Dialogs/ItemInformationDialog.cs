/*
 * Shows the properties of a JsonSerializable object as a table, one row per public property marked
 * with ItemInformationDialogVisibleField. SetObject stores the object and fills the table at once
 * when the views and context exist; otherwise OnStart and OnResume fill it. For re-creation the
 * object is saved as its JSON text plus its type's full name and rebuilt by reflection. SetField
 * formats each row by the object's type and the property's name, picks an icon, and adds a
 * clipboard copy button for transfer links.
 */
namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
	using System;
	using System.Linq;
	using System.Reflection;

	using global::Android.App;
	using global::Android.Content;
	using global::Android.Graphics.Drawables;
	using global::Android.OS;
	using global::Android.Runtime;
	using global::Android.Util;
	using global::Android.Views;
	using global::Android.Widget;

	using Newtonsoft.Json.Linq;

	using Entities;
	using Entities.Helpers;

	using Utilities;

	using File = Entities.File;

	public class ItemInformationDialog : CustomDialogFragment
	{
		/// <summary>
		/// Size in pixels requested before the root view existed; int.MinValue in either field
		/// means no size was requested.
		/// </summary>
		private int _height = int.MinValue;
		private int _width = int.MinValue;

		private string _strDialogTitle;
		private string _strBtnCloseText;
		/// <summary>
		/// Object whose marked properties become the table rows; it is the only field written to
		/// the saved-state bundle.
		/// </summary>
		private JsonSerializable _objToShow;

		private View _mainView;
		private TextView _lblDialogTitle;
		private Button _btnClose;

		private TableLayout _tblItemDetails;

		private LinearLayout _layoutItemInformationDialog;

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			this.Dialog.Window.Attributes.WindowAnimations = Resource.Style.AnimationFitPhone;

			// Testing the type-name key suffices because OnSaveInstanceState writes both keys
			// together.
			if (savedInstanceState != null && savedInstanceState.GetString("ParcelledItemInformationObjectType") != null)
			{
				string savedTypeName = savedInstanceState.GetString("ParcelledItemInformationObjectType");
				string jsonData = savedInstanceState.GetString("ParcelledItemInformationObject");

				// A full name without an assembly name resolves only for types in the calling
				// assembly or the core library; an unresolved name leaves nothing restored.
				// Activator.CreateInstance needs a public parameterless constructor.
				Type objType = Type.GetType(savedTypeName);
				if (objType != null)
				{
					this._objToShow = (JsonSerializable) Activator.CreateInstance(objType);
					this._objToShow.Deserialize(JObject.Parse(jsonData));
				}
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(global::Android.Graphics.Color.Transparent));
			this.Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

			this._mainView = inflater.Inflate(Resource.Layout.DialogItemInformation, container, false);

			this._lblDialogTitle = this._mainView.FindViewById<TextView>(Resource.Id.dialogItemInformation_lblDialogTitle);
			this._btnClose = this._mainView.FindViewById<Button>(Resource.Id.dialogItemInformation_btnClose);
			this._tblItemDetails = this._mainView.FindViewById<TableLayout>(Resource.Id.dialogItemInformation_tblItemDetails);

			this._layoutItemInformationDialog = this._mainView.FindViewById<LinearLayout>(Resource.Id.dialogItemInformation_linearLayoutItemInformation);

			Utilities.SetTypeface(this._lblDialogTitle, Utilities.GetDefaultTypeface());
			Utilities.SetTypeface(this._btnClose, Utilities.GetDefaultTypeface());

			this._lblDialogTitle.Text = this._strDialogTitle ?? "Item Details";
			this._btnClose.Text = this._strBtnCloseText ?? "OK";

			// Applies a size that SetSize stored before this view existed.
			if (this._width != int.MinValue && this._height != int.MinValue)
			{
				SetSize(this._width, this._height);
			}

			this._btnClose.Click += (sender, args) =>
			{
				this.Dismiss();
			};

			return this._mainView;
		}

		public override void OnResume()
		{
			base.OnResume();

			// The table is filled in both OnStart and OnResume; PopulateTable clears it first, so
			// repeated calls leave a single set of rows.
			if (this._objToShow != null)
			{
				this.PopulateTable(this._objToShow);
			}
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			Dialog dlg = base.OnCreateDialog(savedInstanceState);

			// Unlike the message dialog, any Back key event dismisses here, on both down and up.
			dlg.KeyPress += (sender, args) =>
			{
				if (args.KeyCode == Keycode.Back)
				{
					this.Dismiss();
				}
			};

			return dlg;
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			outState.PutString("ParcelledItemInformationObject", this._objToShow.Serialize());
			// The full type name lets OnActivityCreated create the right instance before
			// deserializing the JSON into it.
			outState.PutString("ParcelledItemInformationObjectType", this._objToShow.GetType().FullName);
		}

		private void PopulateTable(JsonSerializable obj)
		{
			// Clearing keeps rows from doubling across calls from OnStart, OnResume and SetObject.
			this._tblItemDetails.RemoveAllViews();

			// Rows follow reflection order; each property carrying the attribute gets a row
			// labelled with the attribute's DisplayName.
			var fieldsToBind = obj.GetType().GetProperties().Where(
				i => i.GetCustomAttributes<ItemInformationDialogVisibleField>().Any());

			foreach (var fieldInfo in fieldsToBind)
			{
				var attr = fieldInfo.GetCustomAttributes<ItemInformationDialogVisibleField>().First();
				string displayName = attr.DisplayName;

				// Each pass inflates new rows, so any click handler SetField attaches belongs to a
				// single row.
				TableRow view = (TableRow) LayoutInflater.From(this.Context).Inflate(Resource.Layout.TableItemInformationParameterRow, null);

				var imgParamIcon = view.FindViewById<ImageView>(Resource.Id.tableItemInformationParameterRow_imgParamIcon);

				var lblParamName = view.FindViewById<TextView>(Resource.Id.tableItemInformationParameterRow_lblParamName);
				var lblParamValue = view.FindViewById<TextView>(Resource.Id.tableItemInformationParameterRow_lblParamValue);

				var chkParamValue = view.FindViewById<global::Android.Support.V7.Widget.AppCompatCheckBox>(Resource.Id.tableItemInformationParameterRow_chkParamValue);

				var btnAction = view.FindViewById<ImageView>(Resource.Id.tableItemInformationParameterRow_btnAction);

				SetField(imgParamIcon, lblParamValue, chkParamValue, btnAction, obj.GetType(), fieldInfo, fieldInfo.GetValue(obj));

				lblParamName.Text = displayName + " ";

				// The checkbox only displays a boolean; disabling it stops taps from changing the
				// shown value.
				chkParamValue.Enabled = false;
				chkParamValue.SupportButtonTintList = VersionIndependantUtils.GetColorStateList(this.Activity, Resource.Color.checkboxColor);

				this._tblItemDetails.AddView(view);
			}

			Utilities.SetDefaultFont(this._tblItemDetails);
		}

		private void SetDefaultSize()
		{
			IWindowManager wm = this.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

			Display display	= wm.DefaultDisplay;

			DisplayMetrics metrics = new DisplayMetrics();
			display.GetMetrics(metrics);

			float scale = this.Resources.DisplayMetrics.Density;

			// Pixels are divided by density to get dp, so the caps below are the same physical
			// size on any screen.
			float heightDp = metrics.HeightPixels / scale;
			float widthDp = metrics.WidthPixels / scale;

			// Takes 90% of the screen, capped at 300 dp wide and 430 dp high. Example: 1080×1920
			// px at density 3 is 360×640 dp, 90% gives 324×576, the caps give 300×430, and the
			// window becomes 900×1290 px.
			heightDp = Math.Min((int) ((heightDp) * 0.9), 430);
			widthDp = Math.Min((int) ((widthDp) * 0.9), 300);

			this.Dialog.Window.SetLayout((int) (widthDp * scale), (int) (heightDp * scale));
		}

		public override void OnStart()
		{
			base.OnStart();

			// Recomputed on each start from the current display metrics.
			SetDefaultSize();

			if (this._objToShow != null)
			{
				this.PopulateTable(this._objToShow);
			}
		}

		public override void OnCancel(IDialogInterface dialog)
		{
			base.OnCancel(dialog);
		}

		public void SetObject(JsonSerializable objToShow)
		{
			this._objToShow = objToShow;

			// Without a view or context the object is only stored, and OnStart or OnResume fills
			// the table later.
			if (this._tblItemDetails != null && this.Context != null)
			{
				this.PopulateTable(this._objToShow);
			}
		}

		public void SetSize(int width, int height)
		{
			if (this._mainView == null)
			{
				this._width = width;
				this._height = height;

				return;
			}

			// A view with no layout parameters yet gets new LinearLayout parameters; either way
			// width and height are overwritten with the request.
			var viewLayoutParams = this._mainView.LayoutParameters ?? new LinearLayout.LayoutParams(width, height);

			viewLayoutParams.Width = width;
			viewLayoutParams.Height = height;

			this._mainView.LayoutParameters = viewLayoutParams;
		}

		public void SetMessage(string content)
		{
			if (this._lblDialogTitle == null)
			{
				this._strDialogTitle = content;
			}
			else
			{
				this._lblDialogTitle.Text = this._strDialogTitle = content;
			}
		}

		public void SetButtonOkText(string text)
		{
			if (this._btnClose == null)
			{
				this._strBtnCloseText = text;
			}
			else
			{
				this._btnClose.Text = this._strBtnCloseText = text;
			}
		}

		public static void SetField(ImageView imgParamIcon, TextView lblParamValue, global::Android.Support.V7.Widget.AppCompatCheckBox chkParamValue, ImageView btnAction, Type dataType, PropertyInfo fieldInfo, object value)
		{
			// Any exception from _SetField is swallowed, so a property that fails to format leaves
			// its row partly filled instead of stopping the remaining rows.
			try
			{
				_SetField(imgParamIcon, lblParamValue, chkParamValue, btnAction, dataType, fieldInfo, value);
			}
			catch
			{
				//Problem with binding.
			}
		}

		private static void _SetField(ImageView imgParamIcon, TextView lblParamValue, global::Android.Support.V7.Widget.AppCompatCheckBox chkParamValue, ImageView btnAction, Type dataType, PropertyInfo fieldInfo, object value)
		{
			string fieldName = fieldInfo.Name;

			var fieldType = fieldInfo.PropertyType;
			// A nullable bool counts as boolean; when its value is null the text label is used and
			// shows None.
			bool isBoolean = fieldType == typeof (bool) || fieldType == typeof (bool?);

			bool treatAsDefaultType = false;

			btnAction.Visibility = ViewStates.Gone;

			// Exactly one of label and checkbox is visible: the checkbox for a non-null boolean,
			// the label otherwise.
			lblParamValue.Visibility = !isBoolean || value == null ? ViewStates.Visible : ViewStates.Gone;
			chkParamValue.Visibility = isBoolean && value != null ? ViewStates.Visible : ViewStates.Gone;

			if (dataType == typeof (Transfer))
			{
				//size
				if (fieldName == "FileSize" || fieldName == "UploadedSize" || fieldName == "DownloadedSize")
				{
					// Null sizes count as zero before the value is unboxed as long for
					// ToHumanReadableSize.
					if (value == null)
					{
						value = 0L;
					}

					lblParamValue.Text = Utilities.ToHumanReadableSize((long) value, true);
				}

				//seconds in seeding
				else if (fieldName == "SecondsInSeeding")
				{
					lblParamValue.Text = (value ?? "None") + "s";
				}

				//link
				else if (fieldName == "TorrentLink" || fieldName == "Source")
				{
					if (value == null)
					{
						value = "";
					}

					// Empty or blank links show None and return early, leaving the copy button
					// hidden.
					if (string.IsNullOrWhiteSpace(value.ToString()))
					{
						lblParamValue.Text = "None";
						return;
					}

					// The link text is also stored in the button's Tag, and the click handler
					// reads it back from the sender to place a plain-text clip on the clipboard.
					btnAction.Tag = lblParamValue.Text = value.ToString();
					btnAction.Visibility = ViewStates.Visible;

					btnAction.Click += (sender, args) =>
					{
						var imageView = (ImageView) sender;

						var clipboard = (ClipboardManager) imageView.Context.GetSystemService(global::Android.Content.Context.ClipboardService);
						var clip = ClipData.NewPlainText("Torrent Link", (string) imageView.Tag);
						clipboard.PrimaryClip = clip;

						Utilities.ShowToast(btnAction.Context, "The value was copied to the clipboard successfully.", ToastLength.Long);
					};
				}
				else
				{
					treatAsDefaultType = true;
				}
			}
			else if ((dataType == typeof(File)) || (dataType == typeof(Video)) || (dataType == typeof(Directory)) || (dataType == typeof(Archive))
				|| (dataType == typeof(AudioFile)))
			{
				// For file-like types only FileSize is formatted here; the icon chain below still
				// runs for every property.
				if (fieldName == "FileSize")
				{
					if (value == null)
					{
						value = 0L;
					}

					lblParamValue.Text = Utilities.ToHumanReadableSize((long) value, true);
				}
				else
				{
					treatAsDefaultType = true;
				}

				if (fieldName == "Id")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_id);
				}
				else if (fieldName == "FileName")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_file_name);
				}
				else if (fieldName == "ContentType")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_file_content_type);
				}
				else if (fieldName == "Crc32")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_file_crc32);
				}
				else if (fieldName == "CreatedAt")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_clock);
				}
				else if (fieldName == "FirstAccessedAt")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_clock);
				}
				else if (fieldName == "UpdatedAt")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_clock);
				}
				else if (fieldName == "FileSize")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_file_size);
				}
				else if (fieldName == "RatingDetails")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_rating_details);
				}
				else if (fieldName == "NextFile")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_next_file);

					// Because NextFile is not FileSize the flag was set above; it is cleared since
					// this branch writes its own text.
					treatAsDefaultType = false;

					var nextFile = value as NextFileDetails;

					if (nextFile != null)
					{
						lblParamValue.Text = nextFile.Name ?? "";
					}
					else
					{
						lblParamValue.Text = "None found";
					}
				}
				else if (fieldName == "PreviousFile")
				{
					imgParamIcon.SetImageResource(Resource.Mipmap.icon_previous_file);

					treatAsDefaultType = false;

					// Accepts either a Video or an AudioFile; any other value, including null,
					// shows "None found".
					var prevFile = (value as Video) ?? (File) (value as AudioFile);
					if (prevFile != null)
					{
						lblParamValue.Text = prevFile.FileName ?? "";
					}
					else
					{
						lblParamValue.Text = "None found";
					}
				}
			}
			else if (dataType == typeof (CollectionOfFiles))
			{
				//size
				if (fieldName == "TotalSize")
				{
					if (value == null)
					{
						value = 0L;
					}

					lblParamValue.Text = Utilities.ToHumanReadableSize((long) value, true);
				}
				else
				{
					treatAsDefaultType = true;
				}
			}
			else
			{
				treatAsDefaultType = true;
			}

			// Default formatting: a non-null boolean sets the checkbox, and any other value shows
			// its ToString, with null shown as None.
			if (treatAsDefaultType)
			{
				if (isBoolean && value != null)
				{
					chkParamValue.Checked = (bool) value; //show checkbox
				}
				else
				{
					lblParamValue.Text = (value ?? "None").ToString(); //ensure show on text
				}
			}
		}
	}
}
