/*
 * Binds one download row of a RecyclerView list. The constructor finds the child views and wires
 * their events once, and SetCurrentItem is called on each bind to refresh the name, checkbox, open
 * button, progress bar and status text for a DownloadProgress. View events are forwarded as the
 * four public events, each carrying this holder, the bound item and its adapter position, so the
 * adapter decides what each tap does. Progress rises are animated by an ObjectAnimator that drives
 * the bar through a ValueExposer wrapping its Progress getter and setter.
 */
using System;
using Android.Animation;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;
using xdm;
using Color = Android.Graphics.Color;
using View = Android.Views.View;
using VersionIndependantUtils = Put.Io.Client.Android.Code.Classes.Utilities.VersionIndependantUtils;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    /// <inheritdoc />
    public class DownloadItemViewHolder : GenericViewHolderType<DownloadProgress>
    {
        /// <summary>
        /// Shared by all four events. index is AdapterPosition at the time of the event, which
        /// RecyclerView reports as -1 (NO_POSITION) when the holder has no current position.
        /// </summary>
        public delegate void RegularEventHandler(DownloadItemViewHolder sender, DownloadProgress progress, int index);

        private View                            _viewMain;
        private LinearLayout                    _itemContainer;
        private AppCompatCheckBox               _selectItem;
        private TextView                        _itemName;
        private Button                          _openFile;
        private TextView                        _statusMessage;
        private ProgressBar                     _progress;
        private ValueExposer                      _valueExposer;
        private ObjectAnimator                  _animator;

        public event RegularEventHandler OnItemClick;
        public event RegularEventHandler OnItemSelected;
        public event RegularEventHandler OnItemLongPressed;
        public event RegularEventHandler OnItemAction;

        /// <inheritdoc />
        public DownloadItemViewHolder(View itemView) : base(itemView)
        {
            CreateView(itemView);
        }

        /// <summary>
        /// Meant to run once, from the constructor; a second call would subscribe the handlers
        /// again, and each tap would then raise its event twice.
        /// </summary>
        public void CreateView(View mainView)
        {
            _viewMain                 = mainView;
            _itemContainer            = _viewMain.FindViewById<LinearLayout>(Resource.Id.itemContainer);
            _selectItem               = _viewMain.FindViewById<AppCompatCheckBox>(Resource.Id.selectItem);
            _itemName                 = _viewMain.FindViewById<TextView>(Resource.Id.itemName);
            _openFile                 = _viewMain.FindViewById<Button>(Resource.Id.openFile);
            _statusMessage            = _viewMain.FindViewById<TextView>(Resource.Id.statusMessage);
            _progress                 = _viewMain.FindViewById<ProgressBar>(Resource.Id.progress);

            _itemName.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), global::Android.Graphics.TypefaceStyle.Normal);
            _openFile.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), global::Android.Graphics.TypefaceStyle.Normal);
            _statusMessage.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), global::Android.Graphics.TypefaceStyle.Normal);
            _selectItem.CheckedChange += SelectItem_CheckedChange;
            _itemContainer.Click      += Item_Click;
            _itemContainer.LongClick  += Item_LongClick;
            _openFile.Click           += ItemAction_OnClick;

            // ObjectAnimator finds the "Value" property on the exposer by name and reads and
            // writes the bar through the two delegates. The 0 to 0 range is a placeholder, because
            // SetCurrentItem sets the real range before each Start.
            _valueExposer = new ValueExposer(() => _progress.Progress, delegate(int value) { _progress.Progress = value;});
            _animator     = ObjectAnimator.OfInt(_valueExposer, "Value", 0, 0);
            _animator.SetDuration(200);
        }

        private void ItemAction_OnClick(object sender, EventArgs eventArgs)
        {
            OnItemAction?.Invoke(this, CurrentItem, AdapterPosition);
        }

        /// <summary>
        /// Also runs when SetCurrentItem assigns Checked and the value changes. That is why
        /// CurrentItem is set before Checked there: the flag is then written to the newly bound
        /// item.
        /// </summary>
        private void SelectItem_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            CurrentItem.IsSelected = e.IsChecked;
            OnItemSelected?.Invoke(this, CurrentItem, AdapterPosition);
        }

        private void Item_LongClick(object sender, View.LongClickEventArgs e)
        {
            OnItemLongPressed?.Invoke(this, CurrentItem, AdapterPosition);
        }

        private void Item_Click(object sender, EventArgs e)
        {
            OnItemClick?.Invoke(this, CurrentItem, AdapterPosition);
        }

        public override void SetCurrentItem(DownloadProgress item)
        {
            // Must come first, because the checkbox assignment below can raise
            // SelectItem_CheckedChange, and GetStatusMessage reads CurrentItem.
            CurrentItem     = item;

            // Set the details for the views
            _itemName.Text  = item.Details.FileName;
            _selectItem.Checked = item.IsSelected;

            bool isDone     = item.Details.DownloadStatus == 3;
            _openFile.Visibility = isDone ? ViewStates.Visible : ViewStates.Gone;

            // Status 3, which GetStatusMessage reports as Downloaded, gets the done drawable;
            // every other status uses the regular bar.
            _progress.ProgressDrawable = VersionIndependantUtils.GetDrawable(_viewMain.Context, item.Details.DownloadStatus == 3 ? Resource.Drawable.progress_done_bar : Resource.Drawable.progress_bar);

            _statusMessage.Text = GetStatusMessage(item.Details);
            var progress        = item.GetProgress();

            // Only a rise from a non-zero value is animated, over 200 ms: a bar at 40 with new
            // progress 55 animates from 40 to 55. A bar at 0, as on a fresh holder, or a drop such
            // as 80 to 10 is set directly.
            if (progress > _progress.Progress && _progress.Progress > 0)
            {
                _animator.SetIntValues(_progress.Progress, progress);
                _animator.Start();
            }
            else
            {
                _progress.Progress = progress;
            }
        }

        /// <summary>
        /// Status 2 shows the downloaded size, " / ", then the total size, both from
        /// ToHumanReadableSize; any code outside 0 to 4 gets the unknown-status text. The status is
        /// read from CurrentItem but the sizes from details, and SetCurrentItem passes the current
        /// item's details, so the two agree.
        /// </summary>
        private string GetStatusMessage(DownloadDetails details)
        {
            if (CurrentItem.Details.DownloadStatus == 3)
            {
                return "Downloaded";
            }
            if (CurrentItem.Details.DownloadStatus == 0)
            {
                return "Waiting for download to start.";
            }
            if (CurrentItem.Details.DownloadStatus == 1)
            {
                return "Paused";
            }
            if (CurrentItem.Details.DownloadStatus == 4)
            {
                return "Terminated due to an error.";
            }
            if (CurrentItem.Details.DownloadStatus == 2)
            {
                return Utilities.Utilities.ToHumanReadableSize(details.CurrentProgress.DownloadedSize, true) +
                       " / " +
                       Utilities.Utilities.ToHumanReadableSize(details.CurrentProgress.TotalSize,      true);
            }
            return "Status unknown. Start or resume to continue.";
        }

        public void ChangeCheckboxVisibility(bool visible)
        {
            _selectItem.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
