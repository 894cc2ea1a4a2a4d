/*
 * Binds one RemoteFolderItemNode to a tree row. The background reflects selection, and the expand
 * button shows unless the folder was listed with no subfolders. The row also shows a folder icon
 * and the name, indented by depth. Tapping the expand area flips the node's IsExpanded before
 * raising OnExpanded, so the handler sees the new state; tapping the row raises OnSelected.
 * Holders are reused, so each Set call replaces ItemDetails.
 */
using System;
using System.Text;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    /// <summary>
    ///     Used to display Directory information in the remote folder tree view
    /// </summary>
    class RemoteFolderItemHolder : RecyclerView.ViewHolder
    {
        public View MainView;
        public LinearLayout ItemContainer;
        public LinearLayout ExpandButtonContainer;
        public ImageView ExpandButton;
        public TextView FileIcon;
        public TextView FileName;

        public RemoteFolderItemNode ItemDetails;
        public event EventHandler<RemoteFolderItemNode> OnExpanded;
        public event EventHandler<RemoteFolderItemNode> OnSelected;

        public RemoteFolderItemHolder(View itemView) : base(itemView)
        {
            MainView = itemView;
            ItemContainer = MainView.FindViewById<LinearLayout>(Resource.Id.RFTContnrLinearLayout);
            ExpandButtonContainer = MainView.FindViewById<LinearLayout>(Resource.Id.RFTEBContnr);
            ExpandButton = MainView.FindViewById<ImageView>(Resource.Id.RFTEBImgView);
            FileIcon = MainView.FindViewById<TextView>(Resource.Id.RFTIconText);
            FileName = MainView.FindViewById<TextView>(Resource.Id.RFTNameText);

            Utilities.Utilities.SetDefaultFont(FileName);
            Utilities.Utilities.SetIconFontTypeface1(FileIcon);

            ExpandButtonContainer.Click += ExpandButtonContainer_OnClick;
            ItemContainer.Click += ItemContainer_OnClick;

            // Stays null until the first Set call binds a node.
            ItemDetails = null;
        }

        public void Set(RemoteFolderItemNode itemNode)
        {
            ItemDetails = itemNode;

            ItemContainer.SetBackgroundResource(itemNode.IsSelected ? Resource.Color.list_row_divider : Resource.Color.list_background_color);
            // The button is shown when the folder has not been listed yet, since it might have
            // children, or when it has subfolders. Invisible keeps the button's space so names
            // stay aligned.
            ExpandButtonContainer.Visibility = (itemNode.InnerFileDetails == null || itemNode.InnerFileDetails.Length != 0) ? ViewStates.Visible : ViewStates.Invisible;
            ExpandButton.SetBackgroundResource(itemNode.IsExpanded ? Resource.Drawable.minus_dark : Resource.Drawable.plus_dark);
            
            FileIcon.Text = MainView.Context.GetString(Resource.String.iconsevenstroke_folder);

            FileName.Text = itemNode.DirDetail.FileName;

            // The padding is 30 pixels per level, so a node at Depth 2 is inset by 60.
            ItemContainer.SetPadding(30 * ItemDetails.Depth, 0, 0, 0);
        }

        private void ExpandButtonContainer_OnClick(object sender, EventArgs eventArgs)
        {
            // The toggle happens first so that listeners read the new expanded state.
            ItemDetails.ToggleExpandStatus();
            OnExpanded?.Invoke(this, ItemDetails);
        }

        private void ItemContainer_OnClick(object sender, EventArgs eventArgs)
        {
            OnSelected?.Invoke(this, ItemDetails);
        }
    }
}
