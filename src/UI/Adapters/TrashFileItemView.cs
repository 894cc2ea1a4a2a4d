/*
 * Holds the views of one trash list row, fills them from a DeletedFile in SetFile, and raises
 * click, long-press and checkbox events carrying the row's adapter position. The checkbox writes
 * the selection straight into the bound DeletedFile before notifying listeners. SetFile picks
 * either an icon-font glyph or an image thumbnail from the file type.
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
    internal class TrashFileItemView : RecyclerView.ViewHolder
    {
        public readonly View ViewMain;

        public LinearLayout FileItemContainer;
        public AppCompatCheckBox SelectFile;
        public TextView OptionName;
        public TextView AdditionalDetails;
        public ImageView Thumbnail;
        public ImageView AccessStatus;
        public TextView FileTypeIcon;
        public RelativeLayout FileIconContainer;
        /// <summary>
        /// Set by SetFile; the checkbox handler writes into it, so a checkbox change before the
        /// first bind would have no file to update.
        /// </summary>
        public DeletedFile FileDetail;

        public event EventHandler<int> OnItemClick;
        public event EventHandler<int> OnItemSelected;
        public event EventHandler<int> OnItemLongPressed;

        public TrashFileItemView(View itemView) : base(itemView)
        {
            ViewMain = itemView;
            FileItemContainer = ViewMain.FindViewById<LinearLayout>(Resource.Id.fileItemContainer);
            SelectFile = ViewMain.FindViewById<AppCompatCheckBox>(Resource.Id.selectFile);
            OptionName = ViewMain.FindViewById<TextView>(Resource.Id.optionName);
            AdditionalDetails = ViewMain.FindViewById<TextView>(Resource.Id.additionalDetails);
            Thumbnail = ViewMain.FindViewById<ImageView>(Resource.Id.thumbnail);
            AccessStatus = ViewMain.FindViewById<ImageView>(Resource.Id.accessStatus);
            FileTypeIcon = ViewMain.FindViewById<TextView>(Resource.Id.fileTypeIcon);
            FileIconContainer = ViewMain.FindViewById<RelativeLayout>(Resource.Id.fileIconContainer);
            OptionName.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Normal);
            AdditionalDetails.SetTypeface(Utilities.Utilities.GetDefaultTypeface(), TypefaceStyle.Normal);

            AccessStatus.Visibility = ViewStates.Gone;
            SelectFile.CheckedChange += SelectFile_CheckedChange;
            FileItemContainer.Click += FileItem_Click;
            FileItemContainer.LongClick += FileItem_LongClick;
        }

        /// <summary>
        /// The bound file's flag is updated before the event, so the adapter's UpdateSelectMode
        /// sees the new selection.
        /// </summary>
        private void SelectFile_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            FileDetail.IsSelected = e.IsChecked;
            // AdapterPosition is the row's current position in the adapter, which is an index into
            // the filtered list.
            OnItemSelected?.Invoke(this, AdapterPosition);
        }

        private void FileItem_LongClick(object sender, View.LongClickEventArgs e)
        {
            OnItemLongPressed?.Invoke(this, AdapterPosition);
        }

        private void FileItem_Click(object sender, EventArgs e)
        {
            OnItemClick?.Invoke(this, AdapterPosition);
        }

        /// <summary>
        /// Each branch sets both FileTypeIcon and Thumbnail visibility, so a recycled row never
        /// shows both.
        /// </summary>
        public void SetFile(DeletedFile fileDetail)
        {
            FileDetail = fileDetail;
            OptionName.Text = fileDetail.FileName;
            AdditionalDetails.Text = $"({fileDetail.HumanReadableFileSize})";
            // A null type is shown as Unknown. Any FileType not listed clears what the recycled
            // view showed before.
            var typeOfFile = fileDetail.TypeOfFile ?? FileType.Unknown;
            switch (typeOfFile)
            {
                case FileType.Archive:
                case FileType.Pdf:
                    {
                        // Archives and PDFs share the archive glyph.
                        Utilities.Utilities.SetTypeface(FileTypeIcon, Utilities.Utilities.GetIconFontTypeface1());
                        FileTypeIcon.Text = Utilities.Utilities.GetContext().GetString(Resource.String.icon_archive);
                        FileTypeIcon.Visibility = ViewStates.Visible;
                        Thumbnail.Visibility = ViewStates.Gone;
                        break;
                    }
                case FileType.Unknown:
                case FileType.Text:
                    {
                        Utilities.Utilities.SetTypeface(FileTypeIcon, Utilities.Utilities.GetIconFontTypeface2());
                        FileTypeIcon.Text = Utilities.Utilities.GetContext().GetString(Resource.String.icon_file);
                        FileTypeIcon.Visibility = ViewStates.Visible;
                        Thumbnail.Visibility = ViewStates.Gone;
                        break;
                    }
                case FileType.Audio:
                    {
                        Utilities.Utilities.SetTypeface(FileTypeIcon, Utilities.Utilities.GetIconFontTypeface1());
                        FileTypeIcon.Text = Utilities.Utilities.GetContext().GetString(Resource.String.icon_music);
                        FileTypeIcon.Visibility = ViewStates.Visible;
                        Thumbnail.Visibility = ViewStates.Gone;
                        break;
                    }
                case FileType.Folder:
                    {
                        Utilities.Utilities.SetTypeface(FileTypeIcon, Utilities.Utilities.GetIconFontTypeface1());
                        FileTypeIcon.Text = Utilities.Utilities.GetContext().GetString(Resource.String.icon_folder);
                        FileTypeIcon.Visibility = ViewStates.Visible;
                        Thumbnail.Visibility = ViewStates.Gone;
                        break;
                    }
                case FileType.Image:
                case FileType.Video:
                    {
                        // With no downloaded bitmap yet, the play_video drawable is shown in its
                        // place.
                        var imageBitmap = fileDetail.IconImage;
                        if (imageBitmap == null)
                            Thumbnail.SetImageResource(Resource.Drawable.play_video);
                        else
                            Thumbnail.SetImageBitmap(imageBitmap);
                        FileTypeIcon.Visibility = ViewStates.Gone;
                        Thumbnail.Visibility = ViewStates.Visible;
                        break;
                    }
                default:
                    FileTypeIcon.Visibility = ViewStates.Gone;
                    Thumbnail.Visibility = ViewStates.Gone;
                    break;
            }

            // The handler is detached while Checked is set so that binding does not count as a
            // user change. Otherwise it would raise OnItemSelected and rewrite IsSelected.
            SelectFile.CheckedChange -= SelectFile_CheckedChange;
            SelectFile.Checked = FileDetail.IsSelected;
            SelectFile.CheckedChange += SelectFile_CheckedChange;
        }

        /// <summary>
        /// Delegates to the row's root view, clearing an animation that is attached to the whole
        /// row.
        /// </summary>
        public void ClearAnimation()
        {
            ViewMain.ClearAnimation();
        }
    }
}
