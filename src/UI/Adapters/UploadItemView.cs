/*
 * Holds the views of one upload row and fills them from an Upload, raising row events that carry
 * the holder's current adapter position. SetUpload stores the upload and sets texts and
 * visibilities from its status and selection. It then moves the progress bar, animating increases
 * with an ObjectAnimator that drives the bar through a ValueExposer. The checkbox handler writes
 * the checked state straight back to the bound upload's IsSelected.
 */
using System;
using Android.Animation;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using static Put.Io.Client.Android.Code.Classes.Entities.Upload;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    class UploadItemView : RecyclerView.ViewHolder
    {
        public readonly View ViewMain;
        public LinearLayout UploadItemContainer;
        public AppCompatCheckBox SelectUpload;
        public TextView UploadState;
        public TextView UploadName;
        public Button GoToFile;
        public TextView StatusMessage;
        public ProgressBar Progress;
        public Code.Classes.Entities.Upload UploadDetail;
        private ObjectAnimator _animator;

        public event EventHandler<int> OnItemClick;
        public event EventHandler<int> OnItemSelected;
        public event EventHandler<int> OnItemLongPressed;
        public event EventHandler<int> OnGoToFileClicked;
        /// <summary>
        /// Wraps get and set of Progress.Progress so that ObjectAnimator can drive it through a
        /// property named Value.
        /// </summary>
        private ValueExposer _valueExposer;

        public UploadItemView(View itemView) : base(itemView)
        {
            ViewMain = itemView;
            UploadItemContainer = ViewMain.FindViewById<LinearLayout>(Resource.Id.LinearLayoutUploadItemContainer);
            SelectUpload = ViewMain.FindViewById<AppCompatCheckBox>(Resource.Id.CheckBoxSelectUpload);
            UploadState = ViewMain.FindViewById<TextView>(Resource.Id.TextViewUploadState);
            UploadName = ViewMain.FindViewById<TextView>(Resource.Id.TextViewUploadName);
            GoToFile = ViewMain.FindViewById<Button>(Resource.Id.ButtonGoToFile);
            StatusMessage = ViewMain.FindViewById<TextView>(Resource.Id.TextViewStatus);
            Progress = ViewMain.FindViewById<ProgressBar>(Resource.Id.ProgressBarUploadProgress);

            UploadName.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Normal);
            GoToFile.SetTypeface(Utilities.Utilities.GetIconFontTypeface1(), TypefaceStyle.Normal);
            StatusMessage.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Normal);
            UploadState.SetTypeface(Utilities.Utilities.GetIconFontTypeface1(), TypefaceStyle.Normal);


            SelectUpload.CheckedChange += SelectUpload_CheckedChange;
            UploadItemContainer.Click += UploadItem_Click;
            UploadItemContainer.LongClick += UploadItem_LongClick;
            GoToFile.Click += GoToFile_OnClick;

            _valueExposer = new Utilities.ValueExposer(() => Progress.Progress, (value =>
            {
                Progress.Progress = value;
            }));

            // The 0-to-0 range is a placeholder; SetUpload sets the real range before each Start.
            // Each animation lasts 200 ms.
            _animator = ObjectAnimator.OfInt(_valueExposer, "Value", 0, 0);
            _animator.SetDuration(200);

        }

        private void GoToFile_OnClick(object sender, EventArgs eventArgs)
        {
            OnGoToFileClicked?.Invoke(this, AdapterPosition);
        }

        /// <summary>
        /// Runs for user taps and also when SetUpload changes Checked, writing the state to
        /// whichever upload is bound at that moment.
        /// </summary>
        private void SelectUpload_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            UploadDetail.IsSelected = e.IsChecked;
            OnItemSelected?.Invoke(this, AdapterPosition);
        }


        private void UploadItem_LongClick(object sender, View.LongClickEventArgs e)
        {
            OnItemLongPressed?.Invoke(this, AdapterPosition);
        }

        private void UploadItem_Click(object sender, EventArgs e)
        {
            OnItemClick?.Invoke(this, AdapterPosition);
        }

        public void SetUpload(Code.Classes.Entities.Upload uploadDetail)
        {
            // UploadDetail is assigned before Checked is set, so the checkbox handler that this
            // assignment can trigger writes to this upload and not to the row's previous one.
            UploadDetail = uploadDetail;
            UploadName.Text = UploadDetail.FileName;
            SelectUpload.Checked = UploadDetail.IsSelected;


            // Failed and Success count as finished for the drawable choice; Failed and Cancelled
            // show an empty bar whatever Progress holds.
            var uploadFinished = UploadDetail.Status == UploadStatus.Failed || UploadDetail.Status == UploadStatus.Success;
            var displayedProgress = UploadDetail.Status == UploadStatus.Failed || UploadDetail.Status == UploadStatus.Cancelled ? 0 : UploadDetail.Progress;

            GoToFile.Visibility = !UploadDetail.IsTransfer && UploadDetail.Status == UploadStatus.Success ? ViewStates.Visible : ViewStates.Gone;
            // A successful, unselected upload shows the state icon in place of its checkbox, which
            // is hidden below; a selected one keeps the checkbox.
            UploadState.Visibility = UploadDetail.Status == UploadStatus.Success && !UploadDetail.IsSelected ? ViewStates.Visible : ViewStates.Gone;
            Progress.ProgressDrawable = VersionIndependantUtils.GetDrawable(ViewMain.Context, uploadFinished ? Resource.Drawable.ProgressFinished : Resource.Drawable.ProgressUploadingItem);

            // The speed uses the format "##.###": 12.34567 prints as "12.346", and 0 prints as an
            // empty string.
            StatusMessage.Text = $"{uploadDetail.UploadedSize.ToHumanReadableSize(true)} / {uploadDetail.FileSize.ToHumanReadableSize(true)} | {(UploadDetail.Status == UploadStatus.Success ? "Successfully Uploaded" : UploadDetail.Status == UploadStatus.Failed ? "Upload Failed" : UploadDetail.Status == UploadStatus.Queued ? "Queued..." : UploadDetail.Status == UploadStatus.Cancelled ? "Cancelled by User" : "Uploading @ " + UploadDetail.AverageSpeed.ToString("##.###") + " KB/s")}";
            SelectUpload.Visibility = UploadDetail.Status == UploadStatus.Success && !UploadDetail.IsSelected ? ViewStates.Gone : ViewStates.Visible;

            // Only a rise from a non-zero bar is animated, e.g. 40 to 55 over 200 ms. A drop, such
            // as to 0 on failure, or a start from 0 is set at once.
            if (displayedProgress > Progress.Progress && Progress.Progress > 0)
            {
                _animator.SetIntValues(Progress.Progress, displayedProgress);
                _animator.Start();
            }
            else
            {
                Progress.Progress = displayedProgress;
            }
        }
    }
}
