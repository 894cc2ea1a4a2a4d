/*
 * Holds the views of one transfer row, sets their fonts once, and turns taps, long presses,
 * checkbox changes and the go-to-file button into events carrying the row's AdapterPosition.
 * SetTransfer binds a Transfer to the row and chooses which parts show from its status and
 * selection. GetEstimatedTime formats the remaining seconds. The checkbox handler writes the
 * selection straight into the bound Transfer, so SetTransfer must have run before the user can
 * toggle it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Transitions;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Humanizer.Bytes;
using Java.Lang;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Exception = System.Exception;
using File = Put.Io.Client.Android.Code.Classes.Entities.File;
using String = System.String;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
	class TransferItemView : RecyclerView.ViewHolder
	{
		public readonly View ViewMain;

		public LinearLayout TransferItemContainer;
		public AppCompatCheckBox SelectTransfer;
		public TextView TransferState;
		public TextView TransferName;
		public Button GoToFile;
		public TextView StatusMessage;
		public TextView EstimatedTime;
		public ProgressBar Progress;
		public Transfer TransferDetail;

		public event EventHandler<int> OnItemClick;
		public event EventHandler<int> OnItemSelected;
		public event EventHandler<int> OnItemLongPressed;
		public event EventHandler<int> OnGoToFileClicked;

		public TransferItemView(View itemView) : base(itemView)
		{
			ViewMain = itemView;

			TransferItemContainer = ViewMain.FindViewById<LinearLayout>(Resource.Id.transferItemContainer);
			SelectTransfer = ViewMain.FindViewById<AppCompatCheckBox>(Resource.Id.selectTransfer);
			TransferState = ViewMain.FindViewById<TextView>(Resource.Id.transferState);
			TransferName = ViewMain.FindViewById<TextView>(Resource.Id.transferName);
			GoToFile = ViewMain.FindViewById<Button>(Resource.Id.goToFile);
			StatusMessage = ViewMain.FindViewById<TextView>(Resource.Id.statusMessage);
			EstimatedTime = ViewMain.FindViewById<TextView>(Resource.Id.estimatedTime);
			Progress = ViewMain.FindViewById<ProgressBar>(Resource.Id.progress);
			
			TransferName.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Normal);
			GoToFile.SetTypeface(Utilities.Utilities.GetIconFontTypeface1(), TypefaceStyle.Normal);
			StatusMessage.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Normal);
			TransferState.SetTypeface(Utilities.Utilities.GetIconFontTypeface1(), TypefaceStyle.Normal);
			EstimatedTime.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Normal);

			SelectTransfer.CheckedChange += SelectTransfer_CheckedChange;
			TransferItemContainer.Click += TransferItem_Click;
			TransferItemContainer.LongClick += TransferItem_LongClick;
			GoToFile.Click += GoToFileOnClick;
		}

		private void GoToFileOnClick(object sender, EventArgs eventArgs)
		{
			OnGoToFileClicked?.Invoke(this, AdapterPosition);
		}

		/// <summary>
		/// Writes the new check state into the bound Transfer before raising OnItemSelected, so
		/// listeners see the updated IsSelected.
		/// </summary>
		private void SelectTransfer_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			TransferDetail.IsSelected = e.IsChecked;
			OnItemSelected?.Invoke(this, AdapterPosition);
		}

		private void TransferItem_LongClick(object sender, View.LongClickEventArgs e)
		{
			OnItemLongPressed?.Invoke(this, AdapterPosition);
		}

		private void TransferItem_Click(object sender, EventArgs e)
		{
			OnItemClick?.Invoke(this, AdapterPosition);
		}

		public void SetTransfer(Transfer transferDetail)
		{
			// The handler is detached while Checked is set from the data, so binding never writes
			// back to the Transfer or raises OnItemSelected; it is reattached at the end.
			SelectTransfer.CheckedChange -= SelectTransfer_CheckedChange;

			TransferDetail = transferDetail;
			TransferName.Text = transferDetail.Name;
			SelectTransfer.Checked = TransferDetail.IsSelected;
			// Falls back to Errormessage only when StatusMessage is null.
			StatusMessage.Text = transferDetail.StatusMessage ?? transferDetail.Errormessage;
			EstimatedTime.Text = GetEstimatedTime(transferDetail.EstimatedTime);

			// Completed and Seeding transfers show the go-to-file button and hide the time
			// estimate. The state icon also shows for them unless the transfer is selected.
			var displayCogIcon = TransferDetail.Status == Transfer.TransferStatus.Completed ||
								 TransferDetail.Status == Transfer.TransferStatus.Seeding;

			GoToFile.Visibility = displayCogIcon ? ViewStates.Visible : ViewStates.Gone;
			TransferState.Visibility = displayCogIcon && !TransferDetail.IsSelected ? ViewStates.Visible : ViewStates.Gone;

			// The checkbox hides only for a completed transfer that is not selected; any other
			// status, or any selected transfer, keeps it visible.
			SelectTransfer.Visibility = TransferDetail.Status == Transfer.TransferStatus.Completed && !TransferDetail.IsSelected
				? ViewStates.Gone
				: ViewStates.Visible;
			// A null percentage shows as an empty bar, and the drawable switches to the complete
			// style only for Completed.
			Progress.Progress = TransferDetail.ProgressPercentage ?? 0;
			Progress.ProgressDrawable = VersionIndependantUtils.GetDrawable(ViewMain.Context,TransferDetail.Status == Transfer.TransferStatus.Completed ? Resource.Drawable.progress_bar_complete : Resource.Drawable.progress_bar_incomplete);
			EstimatedTime.Visibility = (transferDetail.EstimatedTime == null || transferDetail.EstimatedTime == 0) || displayCogIcon ? ViewStates.Gone : ViewStates.Visible;

			SelectTransfer.CheckedChange += SelectTransfer_CheckedChange;
		}

		/// <summary>
		/// Formats seconds as colon-separated two-digit fields, built from seconds leftward; null
		/// or 0 gives an empty string. For 3725: 05 with 62 left, then 02 with 1 left, then 01 with
		/// 0 left stops the loop. That builds "01:02:05:", which becomes "01:02:05" once the
		/// trailing colon is cut.
		/// </summary>
		private string GetEstimatedTime(int? estimatedTime)
		{
			if (estimatedTime == null || estimatedTime == 0)
			{
				return "";
			}

			var secondDenominations = new[] { 60, 60, 24};

			var output = "";

			var divisor = 1;

			int? workingNumber = estimatedTime;

			foreach (var duration in secondDenominations)
			{
				divisor = duration;
				var segment = (workingNumber % divisor).Value;
				workingNumber = workingNumber / divisor;

				output = segment.ToString("00") + ":" + output;

				if (workingNumber == 0)
				{
					break;
				}
			}

			// Whatever remains after dividing hours by 24 is a day count and gets its own field:
			// 90000 seconds gives "01:01:00:00".
			if (workingNumber > 0)
			{
				output = workingNumber.Value.ToString("00") + ":" + output;
			}

			if (output.Length > 0)
			{
				// Each segment was added with a trailing colon; this drops the last one.
				output = output.Substring(0, output.Length - 1);
			}

			return output;
		}
	}

   

}
