/*
 * Binds one row of a file-tree list to a LocalFileItemNode and reports taps on the row back to its
 * owner through two events. The constructor looks up the child views once, applies fonts and
 * attaches click handlers. Set is then called each time the row is bound to a node, and it stores
 * that node in ItemDetails. The click handlers read ItemDetails, so Set must run before any click
 * is handled.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class LocalFileItemHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Raised after the node's IsExpanded flag has already been flipped, so handlers see the
        /// new state.
        /// </summary>
        public event EventHandler<LocalFileItemNode> OnExpanded;
        public event EventHandler<LocalFileItemNode> OnSelected;

        public global::Android.Views.View MainView;
        public LinearLayout ItemContainer;
        public LinearLayout ExpandButtonContainer;
        public ImageView ExpandButton;
        public TextView FileIcon;
        public TextView FileName;
        public LocalFileItemNode ItemDetails;

        /// <summary>
        /// The click handlers are attached here once, for the life of the holder, and not again in
        /// Set. A recycled holder therefore never stacks duplicate handlers.
        /// </summary>
        public LocalFileItemHolder(global::Android.Views.View itemView) : base(itemView)
        {
            MainView = itemView;
            ItemContainer = MainView.FindViewById<LinearLayout>(Resource.Id.itemContainer);
            ExpandButtonContainer = MainView.FindViewById<LinearLayout>(Resource.Id.expandButtonContainer);
            ExpandButton = MainView.FindViewById<ImageView>(Resource.Id.expandButton);
            FileIcon = MainView.FindViewById<TextView>(Resource.Id.fileIcon);
            FileName = MainView.FindViewById<TextView>(Resource.Id.fileName);
            Utilities.Utilities.SetDefaultFont(FileName);
            Utilities.Utilities.SetIconFontTypeface1(FileIcon);
            ExpandButtonContainer.Click += ExpandButtonContainer_OnClick;
            ItemContainer.Click += ItemContainer_OnClick;
            ItemDetails = null;
        }

        public void Set(LocalFileItemNode itemNode)
        {
            ItemDetails = itemNode;
            // Every visual property is reassigned on each bind, so a recycled row keeps nothing
            // from the node it showed before.
            ItemContainer.SetBackgroundResource(itemNode.IsSelected ? Resource.Color.transparent_white : Resource.Color.transparent);
            ExpandButtonContainer.Visibility = itemNode.FileDetail.IsDirectory ? ViewStates.Visible : ViewStates.Invisible;
            ExpandButton.SetBackgroundResource(itemNode.IsExpanded ? Resource.Drawable.expand_file_image : Resource.Drawable.collapse_file_image);
            FileIcon.Text = MainView.Context.GetString(itemNode.FileDetail.IsDirectory ? Resource.String.icon_folder : Resource.String.icon_file);
            FileName.Text = itemNode.FileDetail.Name;
            // Indentation grows 30 pixels per tree level. For example, a node at Depth 2 gets a
            // left padding of 60 and a root node at Depth 0 gets none.
            ItemContainer.SetPadding(30 * ItemDetails.Depth, 0, 0, 0);
            // The typeface is chosen again on each bind because a recycled row may last have shown
            // the other kind of entry.
            if (itemNode.FileDetail.IsDirectory)
                Utilities.Utilities.SetIconFontTypeface1(FileIcon);
            else
                Utilities.Utilities.SetIconFontTypeface2(FileIcon);
        }

        private void ExpandButtonContainer_OnClick(object sender, EventArgs eventArgs)
        {
            // ToggleExpand only flips the flag. It does not show or hide child nodes, so whatever
            // handles OnExpanded has to act on the new state.
            ItemDetails.ToggleExpand();
            OnExpanded?.Invoke(this, ItemDetails);
        }

        private void ItemContainer_OnClick(object sender, EventArgs eventArgs)
        {
            OnSelected?.Invoke(this, ItemDetails);
        }
    }
}
