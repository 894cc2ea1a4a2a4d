/*
 * Binds one file entry to a recycled list row and turns taps on that row into position-based
 * events for the owning adapter. The constructor finds the child views once, applies the typeface
 * and optional padding, and subscribes the click, long-press and checkbox handlers. SetFile then
 * fills the views from a File and keeps that File in FileDetail, which the checkbox handler later
 * writes selection state into. Every bind resets the parts a previous bind may have changed,
 * because the same holder is reused for other files.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.Content;
using System;
using Put.Io.Client.Android.Code.Classes.Entities;
using Android.Views.Animations;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
	class FileItemView : RecyclerView.ViewHolder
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
		/// Set only by SetFile, so SetFile has to run before the checkbox can change, since
		/// SelectFile_CheckedChange writes IsSelected here.
		/// </summary>
		public File FileDetail;

		public event EventHandler<int> OnItemClick;
		public event EventHandler<int> OnItemSelected;
		public event EventHandler<int> OnItemLongPressed;

		/// <summary>
		/// A null fontTypeface falls back to the default typeface; itemBottomMargin of -1 keeps the
		/// layout's own padding.
		/// </summary>
		public FileItemView(View itemView, Typeface fontTypeface = null, int itemBottomMargin = -1) : base(itemView)
		{
			var typeface = fontTypeface ?? Utilities.Utilities.GetDefaultTypeface();

			ViewMain = itemView;

			FileItemContainer = ViewMain.FindViewById<LinearLayout>(Resource.Id.fileItemContainer);

			SelectFile = ViewMain.FindViewById<AppCompatCheckBox>(Resource.Id.selectFile);
			OptionName = ViewMain.FindViewById<TextView>(Resource.Id.optionName);
			AdditionalDetails = ViewMain.FindViewById<TextView>(Resource.Id.additionalDetails);
			Thumbnail = ViewMain.FindViewById<ImageView>(Resource.Id.thumbnail);
			AccessStatus = ViewMain.FindViewById<ImageView>(Resource.Id.accessStatus);
			FileTypeIcon = ViewMain.FindViewById<TextView>(Resource.Id.fileTypeIcon);
			FileIconContainer = ViewMain.FindViewById<RelativeLayout>(Resource.Id.fileIconContainer);

			if (itemBottomMargin != -1)
			{
				// SetPadding replaces all four paddings, so left, top and right become zero while
				// the bottom gets the value converted from dp.
				ViewMain.SetPadding(0, 0, 0, Utilities.Utilities.ConvertDpToPixels(itemBottomMargin));
			}

			OptionName.SetTypeface(typeface, TypefaceStyle.Normal);
			AdditionalDetails.SetTypeface(typeface, TypefaceStyle.Normal);

			SelectFile.CheckedChange += SelectFile_CheckedChange;
			FileItemContainer.Click += FileItem_Click;
			FileItemContainer.LongClick += FileItem_LongClick;
		}

		void SelectFile_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			FileDetail.IsSelected = e.IsChecked;
			// Listeners get the adapter position, not the File, and look the item up themselves;
			// the File's IsSelected is already updated when they run.
			OnItemSelected?.Invoke(this, AdapterPosition);
		}

		void FileItem_LongClick(object sender, View.LongClickEventArgs e)
		{
			OnItemLongPressed?.Invoke(this, AdapterPosition);
		}

		void FileItem_Click(object sender, EventArgs e)
		{
			OnItemClick?.Invoke(this, AdapterPosition);
		}

		public void SetFile(Classes.Entities.File fileDetail)
		{
			FileDetail = fileDetail;

			OptionName.Text = fileDetail.FileName;

			// For a file with no CreatedAt, the duration is measured from now to now. The text is
			// the size in brackets, two spaces, then the duration.
			AdditionalDetails.Text = $"({fileDetail.HumanReadableFileSize})  " + (fileDetail.CreatedAt ?? DateTime.UtcNow).ToHumanReadableDuration(DateTime.UtcNow);

			// The dot appears only for non-folders that have a FirstAccessedAt value; otherwise
			// null is passed, which also removes a dot left from an earlier bind.
			AccessStatus.SetImageDrawable(
				fileDetail.TypeOfFile != FileType.Folder && fileDetail.FirstAccessedAt.HasValue ?
					ContextCompat.GetDrawable(ViewMain.Context, Resource.Drawable.dot) : null
			);

			// A null type is treated as Unknown, which matches no named case; the default clears the
			// icon, thumbnail and animation that the recycled row last had.
			switch (fileDetail.TypeOfFile ?? FileType.Unknown)
			{
				case FileType.Archive:
				case FileType.Pdf:
					Utilities.Utilities.SetTypeface(FileTypeIcon, Utilities.Utilities.GetIconFontTypeface1());
					FileTypeIcon.Text = Utilities.Utilities.GetContext().GetString(Resource.String.material_icon_arrow_up);
					FileTypeIcon.Visibility = ViewStates.Visible;
					Thumbnail.Visibility = ViewStates.Gone;
					break;
				case FileType.Text:
					Utilities.Utilities.SetTypeface(FileTypeIcon, Utilities.Utilities.GetIconFontTypeface2());
					FileTypeIcon.Text = Utilities.Utilities.GetContext().GetString(Resource.String.Xml);
					FileTypeIcon.Visibility = ViewStates.Visible;
					Thumbnail.Visibility = ViewStates.Gone;
					break;
				case FileType.Audio:
					Utilities.Utilities.SetTypeface(FileTypeIcon, Utilities.Utilities.GetIconFontTypeface1());
					FileTypeIcon.Text = Utilities.Utilities.GetContext().GetString(Resource.String.material_icon_headset);
					FileTypeIcon.Visibility = ViewStates.Visible;
					Thumbnail.Visibility = ViewStates.Gone;
					break;
				case FileType.Folder:
					Utilities.Utilities.SetTypeface(FileTypeIcon, Utilities.Utilities.GetIconFontTypeface1());
					FileTypeIcon.Text = Utilities.Utilities.GetContext().GetString(Resource.String.material_icon_action_folder_open);
					FileTypeIcon.Visibility = ViewStates.Visible;
					Thumbnail.Visibility = ViewStates.Gone;
					break;
				case FileType.Image:
				case FileType.Video:
					// Loaded on every image or video bind, but started only when no thumbnail
					// bitmap is available yet.
					var flyingDotAnimation = AnimationUtils.LoadAnimation(Utilities.Utilities.GetContext(), Resource.Animation.flicker_crazy);

					var iconImage = fileDetail.IconImage;

					if (iconImage == null)
					{
						// Clearing the bitmap stops a recycled row's old thumbnail from showing
						// beside the placeholder background and its animation.
						Thumbnail.SetImageBitmap(null);
						Thumbnail.SetBackgroundResource(Resource.Drawable.flyging_dot);
						Thumbnail.StartAnimation(flyingDotAnimation);
					}
					else
					{
						// Stops a placeholder animation that an earlier bind of this holder may
						// have started.
						Thumbnail.ClearAnimation();
						Thumbnail.SetImageBitmap(iconImage);
					}

					FileTypeIcon.Visibility = ViewStates.Gone;
					Thumbnail.Visibility = ViewStates.Visible;
					break;
				default:
					Thumbnail.ClearAnimation();
					Thumbnail.SetImageBitmap(null);
					Thumbnail.Visibility = ViewStates.Gone;
					FileTypeIcon.Text = string.Empty;
					FileTypeIcon.Visibility = ViewStates.Gone;
					break;
			}

			// Unhooking first means setting Checked from the data doesn't run the handler, so
			// binding neither writes IsSelected back nor raises OnItemSelected.
			SelectFile.CheckedChange -= SelectFile_CheckedChange;
			SelectFile.Checked = FileDetail.IsSelected;
			SelectFile.CheckedChange += SelectFile_CheckedChange;
		}

		/// <summary>
		/// Clears the animation on the row's root view only; the Thumbnail animation is stopped
		/// separately during SetFile.
		/// </summary>
		public void ClearAnimation()
		{
			ViewMain.ClearAnimation();
		}
	}
}
