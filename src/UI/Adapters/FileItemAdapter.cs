/*
 * Feeds a RecyclerView with file rows drawn from a full file list and a name-filtered view of it,
 * and tracks which files are selected. The mutating calls (AddFile, RemoveFile, SetFiles,
 * ClearFiles) change the full list, then rerun Filter with the last filter text and mostly finish
 * with UpdateSelectMode. UpdateSelectMode turns select mode on whenever any file in the full list
 * is selected and rebinds every row, so checkboxes show or hide together. Row positions, item ids
 * and index-based selection all use the filtered list. While attached, the adapter listens to the
 * shared image cache and refreshes rows whose icon location matches a finished download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Exception = System.Exception;
using File = Put.Io.Client.Android.Code.Classes.Entities.File;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
	internal class FileItemAdapter : RecyclerView.Adapter
	{
		private readonly Activity _context;
		private readonly List<File> _files;
		/// <summary>
		/// When the filter is empty this is the very same list object as _files, so changes to
		/// _files show through it directly; otherwise it is a new list of matches.
		/// </summary>
		private List<File> _filteredFiles;
		/// <summary>
		/// Stored already trimmed and lower-cased, so Filter(_lastFilter) reapplies it unchanged
		/// after the list changes.
		/// </summary>
		private string _lastFilter;
		private Typeface _fontTypeface;
		private int _itemBottomMargin;
		/// <summary>
		/// Set only by UpdateSelectMode; it drives checkbox visibility in OnBindViewHolder and is
		/// the value SetFiles gives to carried-over selections.
		/// </summary>
		private bool _selectAllModeEnabled;
		private readonly RecyclerView _recyclerView;
		private readonly LinearLayoutManager _layoutManager;
		private bool _usesTabletLayout;

		public int SelectedFileCount => _files.Count(i => i.IsSelected);

		/// <summary>
		/// Indicates if view should be in file select mode, wherein a list of files can be selected for a group action.
		/// </summary>
		public bool IsAnyFileSelected => _files.Any(i => i.IsSelected);

		public List<File> SelectedFiles => _files.Where(i => i.IsSelected).ToList();

		public event EventHandler<int> OnItemClick;
		public event EventHandler<int> OnItemSelected;
		public event EventHandler<int> OnItemLongPressed;

		public FileItemAdapter(Activity context, RecyclerView recyclerView, List<File> files, Typeface fontTypeface = null, int itemBottomMargin = -1)
		{
			_context = context;

			_filteredFiles = _files = new List<File>(files);
			_lastFilter = "";

			_recyclerView = recyclerView;

			HasStableIds = true;

			_layoutManager = (LinearLayoutManager) _recyclerView.GetLayoutManager();

			_fontTypeface = fontTypeface ?? Utilities.Utilities.GetDefaultTypeface();

			_itemBottomMargin = itemBottomMargin;

			_usesTabletLayout = Utilities.Utilities.ShouldUseTabletLayout();

			// Both this window-attach handler and OnAttachedToRecyclerView subscribe, and the
			// adapter check skips subscribing when the view now shows another adapter.
			_recyclerView.ViewAttachedToWindow += (sender, args) =>
			{
				if (_recyclerView.GetAdapter() == this)
					SubscribeToImageCache();
			};
			_recyclerView.ViewDetachedFromWindow += (sender, args) =>
				ImageCache.GetInstance().OnImageDownloaded -= FileItemAdapter_OnImageDownloaded;
		}

		public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
		{
			base.OnAttachedToRecyclerView(recyclerView);
			SubscribeToImageCache();
		}

		public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
		{
			ImageCache.GetInstance().OnImageDownloaded -= FileItemAdapter_OnImageDownloaded;
			base.OnDetachedFromRecyclerView(recyclerView);
		}

		private void SubscribeToImageCache()
		{
			var cache = ImageCache.GetInstance();
			// Removing before adding keeps a single delegate on the cache however often attach
			// fires.
			cache.OnImageDownloaded -= FileItemAdapter_OnImageDownloaded;
			cache.OnImageDownloaded += FileItemAdapter_OnImageDownloaded;
		}

		/// <summary>
		/// Ignores failed downloads with a null bitmap. Otherwise it moves to the UI thread and
		/// notifies every filtered row whose IconLocation equals the downloaded location, which may
		/// be several rows sharing one icon.
		/// </summary>
		private void FileItemAdapter_OnImageDownloaded(string imageLocation, Bitmap imageObj, object context)
		{
			if (imageObj == null)
				return;

			_context?.RunOnUiThread(() =>
			{
				for (var i = 0; i < _filteredFiles.Count; i++)
				{
					var file = _filteredFiles[i];
					if (file.IconLocation != imageLocation)
						continue;

					NotifyItemChanged(i);
				}
			});
		}

		public void UpdateSelectMode(bool shouldUpdateUi = true)
		{
			// Checks the full list, not just the filtered rows, so a selected file hidden by the
			// filter keeps select mode on.
			var selectAllModeEnabled = IsAnyFileSelected;
			_selectAllModeEnabled = selectAllModeEnabled;

			if (shouldUpdateUi)
			{
				NotifyDataSetChanged();
			}
		}

		public void AddFile(File item)
		{
			// Duplicates, as judged by List.Contains, are ignored, and a new file appears as a row
			// only if it matches the current filter.
			if (_files.Contains(item))
			{
				return;
			}

			_files.Add(item);
			Filter(_lastFilter);
		}

		public void RemoveFile(File item)
		{
			_files.Remove(item);

			Filter(_lastFilter);

			UpdateSelectMode();
		}

		public List<File> GetFiles()
		{
			return _files;
		}
 
		/// <summary>
		/// Copies the incoming files into the existing _files list instead of keeping the caller's
		/// list. Files whose Id was selected in the old list get IsSelected set to the current
		/// select-mode flag. For example, with ids 5 and 9 selected and select mode on, the new
		/// objects with ids 5 and 9 come back selected even after the reset.
		/// </summary>
		public void SetFiles(List<File> files, bool resetSelectedStatus = true)
		{
			if (resetSelectedStatus)
			{
				foreach (var file in files)
				{
					file.IsSelected = false;
				}
			}

			var selectedFiles = _files.Where(i => i.IsSelected).Select(i => i.Id).ToArray();

			if (selectedFiles.Any())
			{
				var filesToReapplySelect = files.Where(i => selectedFiles.Contains(i.Id));

				foreach (var file in filesToReapplySelect)
				{
					file.IsSelected = _selectAllModeEnabled;
				}
			}

			_files.Clear();
			_files.AddRange(files);
			
			// Refilters without its own notify, since UpdateSelectMode below rebinds every row
			// anyway.
			Filter(_lastFilter, false);

			UpdateSelectMode();
		}

		public void ClearFiles()
		{
			_files.Clear();
			_filteredFiles.Clear();

			UpdateSelectMode();
		}

		public void SelectAllFiles()
		{
			// Touches only filtered rows and notifies each one it changes; it does not call
			// UpdateSelectMode itself.
			for (var i = 0; i < _filteredFiles.Count; i++)
			{
				var file = _filteredFiles[i];
				if (file.IsSelected)
					continue;

				file.IsSelected = true;
				NotifyItemChanged(i);
			}
		}

		public void DeselectAllFiles()
		{
			// Clears only filtered rows. UpdateSelectMode then recomputes select mode over the
			// full list and rebinds everything, so no per-row notify is needed.
			for (var i = 0; i < _filteredFiles.Count; i++)
			{
				var file = _filteredFiles[i];
				if (!file.IsSelected)
					continue;

				file.IsSelected = false;
			}

			UpdateSelectMode();
		}

		/// <summary>
		/// Matches by Id in the full list and returns early if the file is already deselected. The
		/// row is notified only if that file is visible in the filtered list.
		/// </summary>
		public void DeselectFile(File fileToSelect)
		{
			foreach (var file in _files)
			{
				if (file.Id != fileToSelect.Id)
					continue;

				if (!file.IsSelected)
				{
					return;
				}

				file.IsSelected = false;

				for (var i = 0; i < _filteredFiles.Count; i++)
				{
					var filteredFile = _filteredFiles[i];

					if (filteredFile.Id != fileToSelect.Id)
						continue;

					NotifyItemChanged(i);
					break;
				}

				break;
			}
		}

		/// <summary>
		/// Same Id-based lookup as DeselectFile: it returns early if the file is already selected
		/// and notifies only a visible row.
		/// </summary>
		public void SelectFile(File fileToSelect)
		{
			foreach (var file in _files)
			{
				if (file.Id != fileToSelect.Id)
					continue;

				if (file.IsSelected)
					return;

				file.IsSelected = true;

				for (var i = 0; i < _filteredFiles.Count; i++)
				{
					var filteredFile = _filteredFiles[i];

					if (filteredFile.Id != fileToSelect.Id)
						continue;

					NotifyItemChanged(i);
					break;
				}

				break;
			}
		}

		public void ReapplyFilter()
		{
			Filter(_lastFilter);
		}

		/// <summary>
		/// The index is a filtered position; an out-of-range index throws inside the try and is
		/// swallowed, leaving nothing changed.
		/// </summary>
		public void DeselectFile(int index)
		{
			try
			{
				var file = _filteredFiles[index];

				if (!file.IsSelected)
				{
					return;
				}

				file.IsSelected = false;

				NotifyItemChanged(index);
			}
			catch
			{
				// ignored
			}
		}

		public void SelectFile(int index)
		{
			try
			{
				var file = _filteredFiles[index];
				
				if (file.IsSelected) return;

				file.IsSelected = true;

				NotifyItemChanged(index);
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// Stable ids come from the file Id, falling back to 0 when the entry or its Id is null.
		/// </summary>
		public override long GetItemId(int position)
		{
			return _filteredFiles[position]?.Id ?? 0;
		}

		public void Filter(string text, bool shouldUpdateUi = true)
		{
			// Null counts as empty. Matching is a case-insensitive substring test on FileName; for
			// example, "mov" matches "Movie.MKV".
			text = (text ?? "").Trim().ToLower();

			_lastFilter = text;

			_filteredFiles = string.IsNullOrWhiteSpace(text) ? _files : _files.Where(i => i.FileName.ToLower().Contains(text)).ToList();

			if (shouldUpdateUi)
			{
				NotifyDataSetChanged();
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var viewHolder = holder as FileItemView;
			var file = _filteredFiles[position];

			if (viewHolder == null) return;

			// Resets the thumbnail to the page_white drawable before SetFile, so a reused holder
			// starts from that placeholder.
			viewHolder.Thumbnail.SetImageResource(Resource.Drawable.page_white);

			viewHolder.SetFile(file);

			viewHolder.SelectFile.Visibility = _selectAllModeEnabled ? ViewStates.Visible : ViewStates.Gone;

			// Bound holders are tracked here and removed again in OnViewRecycled.
			_viewHoldersInView.Add(holder);
		}

		private readonly List<RecyclerView.ViewHolder> _viewHoldersInView = new List<RecyclerView.ViewHolder>();

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var itemView = LayoutInflater.From(parent.Context)
				.Inflate(_usesTabletLayout ? Resource.Layout.file_item_view_tablet : Resource.Layout.file_item_view_phone, parent, false);

			var viewHolder = new FileItemView(itemView, _fontTypeface, _itemBottomMargin);

			viewHolder.OnItemClick += FileItem_OnItemClick;
			viewHolder.OnItemSelected += FileItem_OnItemSelected;
			viewHolder.OnItemLongPressed += FileItem_OnItemLongPressed;


			return viewHolder;
		}

		public override void OnViewRecycled(Java.Lang.Object holder)
		{
			if ((holder as RecyclerView.ViewHolder) == null)
			{
				return;
			}

			var viewHolder = (RecyclerView.ViewHolder) holder;

			_viewHoldersInView.Remove(viewHolder);
		}

		/// <summary>
		/// Forwards to listeners first, then recomputes select mode so the checkboxes of every row
		/// appear or vanish together. Plain clicks below only forward.
		/// </summary>
		private void FileItem_OnItemLongPressed(object sender, int e)
		{
			OnItemLongPressed?.Invoke(sender, e);
			UpdateSelectMode();
		}

		private void FileItem_OnItemSelected(object sender, int e)
		{
			OnItemSelected?.Invoke(sender, e);
			UpdateSelectMode();
		}

		private void FileItem_OnItemClick(object sender, int e)
		{
			OnItemClick?.Invoke(sender, e);
		}

		/// <summary>
		/// Counts filtered rows only; AllItemCount gives the size of the full list.
		/// </summary>
		public override int ItemCount => _filteredFiles.Count;

		public int AllItemCount => _files.Count;
	}
}
