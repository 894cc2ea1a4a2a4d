/*
 * Holds the views of one shared-file row. The constructor finds them, applies the default font and
 * wires the action button, and SetSharedFileDetail fills them for the bound SharedFile on each
 * bind. The button raises OnUnshared with this holder as sender and its adapter position, and the
 * adapter reads SharedFileDetail from the sender to know which file to unshare. Depending on the
 * file type, the icon is either a glyph from an icon font or the file's thumbnail bitmap.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Color = Android.Graphics.Color;
using View = Android.Views.View;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class SharedFileViewItem : RecyclerView.ViewHolder
    {
        public readonly View ViewMain;
        public LinearLayout SharedFileItemContainer;
        public ImageView IconImage;
        public TextView  IconText;
        public TextView  FileName;
        public TextView  FileDetails;
        public Button    Action;
        /// <summary>
        /// Null until the first bind; after that, it is the file currently shown in the row.
        /// </summary>
        public SharedFile  SharedFileDetail;
        public event EventHandler <int> OnUnshared;

        /// <inheritdoc />
        public SharedFileViewItem(View itemView) : base(itemView)
        {
            ViewMain           = itemView;
            SharedFileItemContainer = ViewMain.FindViewById<LinearLayout>(Resource.Id.fileItemContainer);
            IconImage               = ViewMain.FindViewById<ImageView>(Resource.Id.icon);
            IconText                = ViewMain.FindViewById<TextView>(Resource.Id.iconText);
            FileName                = ViewMain.FindViewById<TextView>(Resource.Id.fileName);
            FileDetails             = ViewMain.FindViewById<TextView>(Resource.Id.fileDetails);
            Action                  = ViewMain.FindViewById<Button>(Resource.Id.action);

            Utilities.Utilities.SetDefaultFont(ViewMain);
            Action.Click += Action_OnClick;
        }

        private void Action_OnClick(object sender, EventArgs eventArgs)
        {
            // The position can be -1 when RecyclerView has no current position for the holder.
            OnUnshared?.Invoke(this, AdapterPosition);
        }

        public void SetSharedFileDetail(SharedFile sharedFile)
        {
            SharedFileDetail        = sharedFile;
            UpdateSharedFileIcon();

            // A missing share count shows as 0, and only exactly 1 is singular: 1 gives "Shared
            // with 1 Person", while 0 and 3 give "Persons".
            int numShared                      = SharedFileDetail.SharedWith.GetValueOrDefault();
            FileName.Text                      = sharedFile.FileName;
            FileDetails.Text                   = $"Shared with {numShared} Person{(numShared != 1 ? "s" : "")}";
            Action.Text                        = "UNSHARE";
        }

        private void UpdateSharedFileIcon()
        {
            // Types not matched below, including Unknown, clear the icon views, so a recycled row
            // does not show the previous file's icon.
            var fileType = SharedFileDetail.TypeOfFile ?? FileType.Unknown;
            // Every matched branch sets both views' visibility, because a recycled holder may
            // arrive with either one shown. Archives and PDFs share the archive glyph.
            if (fileType == FileType.Archive || fileType == FileType.Pdf)
            {
                Utilities.Utilities.SetTypeface(IconText, Utilities.Utilities.GetIconFontTypeface1());
                IconText.Text       = Utilities.Utilities.GetContext().GetString(Resource.String.common_icon_archive);
                IconText.Visibility = ViewStates.Visible;
                IconImage.Visibility = ViewStates.Gone;
            }
            else if (fileType == FileType.Text)
            {
                // Text files use the second icon font, unlike the other glyph branches.
                Utilities.Utilities.SetTypeface(IconText, Utilities.Utilities.GetIconFontTypeface2());
                IconText.Text       = Utilities.Utilities.GetContext().GetString(Resource.String.common_icon_ebook);
                IconText.Visibility = ViewStates.Visible;
                IconImage.Visibility = ViewStates.Gone;
            }
            else if (fileType == FileType.Audio)
            {
                Utilities.Utilities.SetTypeface(IconText, Utilities.Utilities.GetIconFontTypeface1());
                IconText.Text       = Utilities.Utilities.GetContext().GetString(Resource.String.common_icon_audio);
                IconText.Visibility = ViewStates.Visible;
                IconImage.Visibility = ViewStates.Gone;
            }
            else if (fileType == FileType.Folder)
            {
                Utilities.Utilities.SetTypeface(IconText, Utilities.Utilities.GetIconFontTypeface1());
                IconText.Text       = Utilities.Utilities.GetContext().GetString(Resource.String.common_icon_folder);
                IconText.Visibility = ViewStates.Visible;
                IconImage.Visibility = ViewStates.Gone;
            }
            else if (fileType == FileType.Image || fileType == FileType.Video)
            {
                // Image and video rows show the file's bitmap when it has one, and the movie
                // drawable otherwise. The adapter rebinds the row once the image cache reports a
                // download for its icon location.
                var thumbnailImage = SharedFileDetail.IconImage;
                if (thumbnailImage == null)
                {
                    IconImage.SetImageResource(Resource.Drawable.movie_icon);
                }
                else
                {
                    IconImage.SetImageBitmap(thumbnailImage);
                }
                IconText.Visibility = ViewStates.Gone;
                IconImage.Visibility = ViewStates.Visible;
            }
            else
            {
                IconText.Visibility = ViewStates.Gone;
                IconImage.Visibility = ViewStates.Gone;
            }
        }
    }
}
