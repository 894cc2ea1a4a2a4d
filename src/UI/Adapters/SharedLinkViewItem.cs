/*
 * Displays one shared-link row with the file's screenshot, name, recipient and remaining hours.
 * Taps on its REVOKE button reach the adapter through OnUnshared, carrying the row's current
 * position.
 */
using System;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class SharedLinkViewItem : RecyclerView.ViewHolder
    {
        public event EventHandler<int> OnUnshared;

        public readonly View ViewMain;
        public LinearLayout SharedFileItemContainer;
        public ImageView IconImage;
        public TextView IconText;
        public TextView FileName;
        public TextView FileDetails;
        public Button Action;
        public SharedLink SharedLinkDetail;

        public SharedLinkViewItem(View itemView) : base(itemView)
        {
            ViewMain = itemView;
            SharedFileItemContainer = ViewMain.FindViewById<LinearLayout>(Resource.Id.SharedFileItemContainer);
            IconImage = ViewMain.FindViewById<ImageView>(Resource.Id.SharedFileItemIconImage);
            IconText = ViewMain.FindViewById<TextView>(Resource.Id.SharedFileItemIconText);
            FileName = ViewMain.FindViewById<TextView>(Resource.Id.SharedFileItemName);
            FileDetails = ViewMain.FindViewById<TextView>(Resource.Id.SharedFileItemDesc);
            Action = ViewMain.FindViewById<Button>(Resource.Id.SharedFileItemActionButton);

            Utilities.Utilities.SetDefaultFont(ViewMain);
            Action.Click += Action_OnClick;
        }

        private void Action_OnClick(object sender, EventArgs eventArgs)
        {
            OnUnshared?.Invoke(this, AdapterPosition);
        }

        /// <summary>
        /// Called on every bind. The icon text is always hidden and the image shown, and the
        /// placeholder drawable is used while no screenshot bitmap is loaded.
        /// </summary>
        public void SetSharedLinkDetail(SharedLink sharedLink)
        {
            SharedLinkDetail = sharedLink;

            Bitmap bitmapImage = SharedLinkDetail.UserFileInfo.ScreenshotImage;
            if (bitmapImage == null)
            {
                IconImage.SetImageResource(Resource.Drawable.profile_image);
            }
            else
            {
                IconImage.SetImageBitmap(bitmapImage);
            }

            IconImage.SetScaleType(ImageView.ScaleType.CenterCrop);

            IconText.Visibility = ViewStates.Gone;
            IconImage.Visibility = ViewStates.Visible;

            FileName.Text = sharedLink.UserFileInfo.Name;
            // Hours left are truncated toward zero, so 47.9 hours shows as 47. A link with no
            // expiration date shows 0.
            FileDetails.Text = $"Shared with {SharedLinkDetail.ReceiverMail} and will expire in {(int)((SharedLinkDetail.ExpirationDateTime ?? DateTime.Now) - DateTime.Now).TotalHours} hrs.";

            Action.Text = "REVOKE";
        }
    }
}
